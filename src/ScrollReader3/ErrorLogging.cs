namespace ScrollReader3
{
    using System;
    using System.IO;
    
    public static class ErrorLogging
    {
        /// <summary>
        /// Appends the time and the exception to file. It is called from catch blocks, so a
        /// failure to write is swallowed.
        /// </summary>
        public static void LogError(string file, Exception e)
        {
            try
            {
                using (StreamWriter writer = new StreamWriter(file, true))
                {
                    writer.WriteLine("{0} {1}", DateTime.Now, e);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
