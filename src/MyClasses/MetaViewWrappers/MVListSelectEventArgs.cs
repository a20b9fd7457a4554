/*
 * Event data for a list selection, carrying the control Id plus the Row and Column of the selected
 * cell; all three are set once at construction and cannot change afterwards.
 */
namespace MyClasses.MetaViewWrappers
{
    internal class MVListSelectEventArgs : MVControlEventArgs
    {
        private int row;
        private int col;
        
        internal MVListSelectEventArgs(int ID, int Row, int Column) : base(ID)
        {
            this.row = Row;
            this.col = Column;
        }
    
        public int Row
        {
            get
            {
                return this.row;
            }
        }
    
        public int Column
        {
            get
            {
                return this.col;
            }
        }
    }
}
