namespace MyClasses.MetaViewWrappers
{
    using System;
    
    internal interface ICheckBox : IControl
    {
        bool Checked { get; set; }
    
        /// <summary>
        /// Raised when the user changes the box; setting Checked raises nothing.
        /// </summary>
        event EventHandler Change_Old;
    }
}
