namespace GarlaFen
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Reader reprogram class
    /// </summary>
    public abstract class IReaderReprogram
    {
        /// <summary>
        /// Get the reprogram name
        /// </summary>
        public abstract string Name
        {
            get;
        }

        public abstract string GetCurrentVersion();
        public abstract IComparer<string> VersionComparer();

        /// <summary>
        /// Get the embedded reprogram resource name
        /// </summary>
        public abstract string FolderName
        {
            get;
        }

        /// <summary>
        /// Start the re-programming
        /// </summary>
        /// <param name="filename">The file to flash</param>
        /// <returns>True: Successfully started Flash; False: Failed</returns>
        public abstract bool StartReprogram(string filename);
    }

    /// <summary>
    /// Compares dotted numeric versions, ignoring anything from the first comma onward and skipping
    /// the first skip_digits parts. For example, "1.2.10" against "1.2.9" gives 1.
    /// </summary>
    internal class VersionStringCompare : IComparer<string>
    {
        int skip;

        public VersionStringCompare(int skip_digits = 0)
        {
            skip = skip_digits;
        }

        public int Compare(string x, string y)
        {
            if( x.IndexOf(',') > 0 )
                x = x.Substring( 0, x.IndexOf(',') );
            if( y.IndexOf(',') > 0 )
                y = y.Substring( 0, y.IndexOf(',') );

            string[] x1 = x.Split('.');
            string[] y1 = y.Split('.');

            // When the part counts differ, the version with more parts is the newer.
            if (x1.Length != y1.Length)
                return x1.Length - y1.Length;

            for( int i = skip; i < x1.Length; i++ )
            {
                // Every part must be a plain integer, or Int32.Parse throws.
                int a = Int32.Parse(x1[i]);
                int b = Int32.Parse(y1[i]);

                if( a != b )
                    return a - b;
            }
            return 0;
        }
    }
}
