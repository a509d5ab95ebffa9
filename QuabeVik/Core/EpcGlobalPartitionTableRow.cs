/*
 * Holds one row of an EPC partition table: the partition value, and how many digits and bits go to
 * the company prefix and to the remaining field.
 */
namespace QuabeVik.Core
{
    public class EpcGlobalPartitionTableRow
    {
        public int PartitionValue { get; private set;}
        public int GcpDigits { get; private set; }
        public int GcpBits { get; private set; }
        public int OtherDigits { get; private set; }
        public int OtherBits { get; private set; }


        /// <summary>
        /// Arguments come bits before digits, unlike the property order; the tables pass them in
        /// this order.
        /// </summary>
        public EpcGlobalPartitionTableRow(int pv, int gb, int gd, int ob, int od)
        {
            this.PartitionValue = pv;
            this.GcpBits = gb;
            this.GcpDigits = gd;
            this.OtherBits = ob;
            this.OtherDigits = od;
        }

    }
}
