/*
 * Event data for a text box change, pairing the control Id with the Text given at construction,
 * stored exactly as passed with no null check.
 */
namespace MyClasses.MetaViewWrappers
{
    internal class MVTextBoxChangeEventArgs : MVControlEventArgs
    {
        private string text;
        
        internal MVTextBoxChangeEventArgs(int ID, string text) : base(ID)
        {
            this.text = text;
        }
    
        public string Text
        {
            get
            {
                return this.text;
            }
        }
    }
}
