using System.ComponentModel.DataAnnotations;

namespace QuabeVik.Core.Enumerations
{
    /// <summary>
    /// The EPC encodings; the values are stored in settings, so Hex stays 0.
    /// </summary>
    public enum EncodingType
    {
        [Display(Description = "Hex")]
        Hex = 0,
        [Display(Description = "ASCII")]
        Ascii,
        [Display(Description = "SGTIN-96")]
        Sgtin96,
        [Display(Description = "SGTIN-96 MVCS")]
        Sgtin96Mvcs,
        [Display(Description = "GIAI-96")]
        Giai96,
        [Display(Description = "GRAI-96")]
        Grai96
    }
}
