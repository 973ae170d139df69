/*
 * Holds one chunk of a file transfer: a file ID, a byte array and a last-chunk flag. FilePackage
 * is marked serializable. FilePackageContract mirrors the same three values with its own fields,
 * so a package can be converted to a contract and back without loss. Both conversions copy
 * references, so the data array is shared, not duplicated.
 */
using System;
using ESBasic.ObjectManagement;
using ESPlus.Serialization;
using ESPlus.Core;

namespace ESPlus.FileTransceiver
{
    [Serializable]
    public class FilePackage
    {
        public FilePackage()
        { 
        }

        public FilePackage(string _fileID, byte[] _data, bool _isLast)
        {
            this.fileID = _fileID;
            this.data = _data;
            this.isLastPackage = _isLast;
        }

        /// <summary>
        /// Defaults to an empty string rather than null when the parameterless constructor is used.
        /// </summary>
        private string fileID = "";
        public string FileID
        {
            get
            {
                return fileID;
            }
            set
            {
                fileID = value;
            }
        }


        /// <summary>
        /// Null until set; the constructor stores the caller's array reference as is.
        /// </summary>
        private byte[] data = null;
        public byte[] Data
        {
            get
            {
                return data;
            }
            set
            {
                data = value;
            }
        }
        private bool isLastPackage = false;
        public bool IsLastPackage
        {
            get
            {
                return isLastPackage;
            }
            set
            {
                isLastPackage = value;
            }
        }
    }

    public class FilePackageContract
    {
        public FilePackageContract()
        { 
        }

        /// <summary>
        /// Throws NullReferenceException if package is null; the data array is assigned by
        /// reference, so both objects see later changes to its contents.
        /// </summary>
        public FilePackageContract(FilePackage package)
        {
            this.data = package.Data;
            this.fileID = package.FileID;
            this.isLastPackage = package.IsLastPackage;
        }

        private byte[] data = null;
        public byte[] Data
        {
            get
            {
                return data;
            }
            set
            {
                data = value;
            }
        }

        private bool isLastPackage = false;
        public bool IsLastPackage
        {
            get
            {
                return isLastPackage;
            }
            set
            {
                isLastPackage = value;
            }
        }

        private string fileID = "";
        public string FileID
        {
            get
            {
                return fileID;
            }
            set
            {
                fileID = value;
            }
        }


        /// <summary>
        /// Builds a fresh FilePackage from the current field values, sharing the same data array.
        /// </summary>
        public FilePackage GetFilePackage()
        {
            return new FilePackage(fileID, data, isLastPackage);
        }
    }
}
