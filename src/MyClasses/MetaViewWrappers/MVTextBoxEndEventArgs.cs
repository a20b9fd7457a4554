/*
 * Event data for the end of text box editing, pairing the control Id with a Success flag fixed at
 * construction.
 */
namespace MyClasses.MetaViewWrappers
{
    internal class MVTextBoxEndEventArgs : MVControlEventArgs
    {
        private bool success;
        
        internal MVTextBoxEndEventArgs(int ID, bool success) : base(ID)
        {
            this.success = success;
        }
    
        public bool Success
        {
            get
            {
                return this.success;
            }
        }
    }
}
