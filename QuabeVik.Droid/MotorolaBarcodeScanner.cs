using Android.Content;

namespace QuabeVik.Droid
{
    /// <summary>
    /// Older Motorola scanner: the same DataWedge broadcast intents as Zebra's, under Motorola's names.
    /// </summary>
    public class MotorolaBarcodeScanner : ZebraBarcodeScanner
    {
        public MotorolaBarcodeScanner(Context context)
            : base(context, "com.motorolasolutions.emdk.datawedge", "com.motorolasolutions.emdk.datawedge.api.ACTION_SOFTSCANTRIGGER",
                  "com.motorolasolutions.emdk.datawedge.api.EXTRA_PARAMETER", "com.quabevik.scanscanwrite.MOTOROLA_BARCODE",
                  "com.motorolasolutions.emdk.datawedge.data_string")
        {
        }
    }
}
