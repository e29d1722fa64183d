using Xamarin.Forms;

namespace SolriLia.Apps.Utils
{
    /// <summary>
    /// Entry for URLs and user names, where spell check and text prediction only get in the way.
    /// </summary>
    public class NoHelperEntry : Entry
    {
        public NoHelperEntry()
        {
            IsSpellCheckEnabled = false;
            IsTextPredictionEnabled = false;
        }
    }
}
