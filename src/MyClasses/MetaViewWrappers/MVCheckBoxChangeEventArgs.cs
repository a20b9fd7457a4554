/*
 * Event data for a checkbox change: the base class carries the control Id, and Checked reports the
 * checked state passed in at construction.
 */
namespace MyClasses.MetaViewWrappers
{
    internal class MVCheckBoxChangeEventArgs : MVControlEventArgs
    {
        private bool check;
        
        internal MVCheckBoxChangeEventArgs(int ID, bool Check) : base(ID)
        {
            this.check = Check;
        }
    
        public bool Checked
        {
            get
            {
                return this.check;
            }
        }
    }
}
