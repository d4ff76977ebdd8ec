#pragma warning disable 1591

namespace ConsoleLauncher {
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("MyTemplate", "10.0.0.0")]
    internal class ConsoleStartup : Microsoft.VisualBasic.ApplicationServices.ConsoleApplicationBase {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ConsoleStartup() {
        }
    }
}
 
 

#pragma warning restore 1591
