namespace Framework.Properties
{
    /// <summary>
    /// Classe de recursos fortemente tipada, como o Visual Studio a gera a partir de Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("Framework.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// A SQLite.Interop.dll de x86 do Windows, gravada por Controller.Extrair_DLL_Respaldo.
        /// </summary>
        internal static byte[] x86_SQLite_Interop
        {
            get
            {
                object obj = ResourceManager.GetObject("x86_SQLite_Interop");
                return ((byte[])(obj));
            }
        }
    }
}
