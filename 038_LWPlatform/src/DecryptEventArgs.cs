using System;

namespace LWPlatform
{
    public class DecryptEventArgs : EventArgs, IDisposable
    {
        private String Crypto;
        public string Value
        {
            get
            {
                return Crypto;
            }
            set
            {
                Crypto = value;
            }
        }

        /// <summary>
        /// Dispose of the object
        /// </summary>
        /// <param name="managedResource">Same Object</param>
        protected virtual void Dispose(bool managedResource)
        {
            //Check explicit call
            if (managedResource)
            {
                Crypto = null;
                GC.SuppressFinalize(this);
            }
        }
        
        /// <summary>
        /// IDisposable Overridden function
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }
    }
}
