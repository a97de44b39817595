// Stand-in for XNA 3.1's Microsoft.Xna.Framework.Storage, which MonoGame does not have. The storage
// device is the user's home folder on this machine; it is connected while that folder is there, and
// each container is a folder in it named after the container.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    public class StorageDevice
    {
        private string m_root = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

        public bool IsConnected
        {
            get { return Directory.Exists(m_root); }
        }

        public StorageContainer OpenContainer(string titleName)
        {
            if (!IsConnected)
            {
                throw new IOException("The storage device is not connected.");
            }
            return new StorageContainer(Directory.CreateDirectory(System.IO.Path.Combine(m_root, titleName)).FullName);
        }
    }

    public class StorageContainer : IDisposable
    {
        private string m_path;

        internal StorageContainer(string path)
        {
            m_path = path;
        }

        public string Path
        {
            get { return m_path; }
        }

        public void Dispose()
        {
        }
    }
}
