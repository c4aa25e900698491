/*
 * Holds a settable checked flag and a text string, with no behavior.
 */
namespace Simple.Forms
{
    public class AlertChecker
    {
        public AlertChecker()
        {
        }

        public bool IsChecked { get; set; }

        public string CheckText { get; set; }
    }
}
