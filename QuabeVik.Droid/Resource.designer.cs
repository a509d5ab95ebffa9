#pragma warning disable 1591

namespace QuabeVik.Droid {
	
	
    /// <summary>
    ///  Fake type that represents the resources in an Android app.
    /// </summary>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.2.120")]
	public partial class Resource {
		
		static Resource() {
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
		
		public partial class Layout {
			
			// aapt resource value: 0x7F0B0001
			public const int Tabbar = 2131427329;
			
			// aapt resource value: 0x7F0B0002
			public const int Toolbar = 2131427330;
			
			static Layout() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Layout() {
			}
		}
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
