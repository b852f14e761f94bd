namespace Patcher
{
    using System.Runtime.InteropServices;

    // What the page in the patcher's browser may call: OpenURL alone.
    [ComVisible(true)]
    public class ScriptingObject
    {
        private formPatcher patcher;

        public ScriptingObject(formPatcher patcher)
        {
            this.patcher = patcher;
        }

        public void OpenURL(string url)
        {
            this.patcher.OpenURL(url);
        }
    }
}
