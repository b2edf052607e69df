namespace QuadeVel.Properties {
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("QuadeVel.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   The language data of the translator (lng.dat).
        /// </summary>
        internal static string lng {
            get {
                return ResourceManager.GetString("lng");
            }
        }
        
        internal static global::System.Drawing.Bitmap Delete16 {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("Delete16")));
            }
        }
    }
}
