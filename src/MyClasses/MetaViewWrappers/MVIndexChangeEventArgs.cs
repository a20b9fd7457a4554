/*
 * Event data for an index change, pairing the control Id with the new Index; both are fixed at
 * construction and are read-only.
 */
namespace MyClasses.MetaViewWrappers
{
    using System;
    
    internal class MVIndexChangeEventArgs : MVControlEventArgs
    {
        private int index;
        
        internal MVIndexChangeEventArgs(int ID, int Index) : base(ID)
        {
            this.index = Index;
        }
    
        public int Index
        {
            get
            {
                return this.index;
            }
        }
    }
}
