/*
 * Base event data for wrapped view controls: a read-only control Id, set once at construction and
 * extended by the more specific args classes.
 */
namespace MyClasses.MetaViewWrappers
{
    using System;
    
    internal class MVControlEventArgs : EventArgs
    {
        private int id;
        
        internal MVControlEventArgs(int ID)
        {
            this.id = ID;
        }
    
        public int Id
        {
            get
            {
                return this.id;
            }
        }
    }
}
