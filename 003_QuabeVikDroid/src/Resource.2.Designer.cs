#pragma warning disable 1591

namespace QuabeVik.Droid {
    
    
    /// <summary>
    ///  Fake type that represents the resources in an Android app.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.2.120")]
    public partial class Resource {
        /// <summary>
        ///  Fake type that represents the styles in an Android app.
        /// </summary>
        public partial class Style {
            static Style() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Style() {
            }
        }
    }
}
#pragma warning restore 1591
