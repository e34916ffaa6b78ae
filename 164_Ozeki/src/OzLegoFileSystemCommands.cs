/*
 * Defines the request objects for Lego file-system operations: a base class that carries the
 * operation type, and one subclass per operation. Each subclass constructor sets its own Type
 * value, so Type tells which subclass a command is. The fields are public and only hold the
 * request's arguments.
 */
using System;

namespace Ozeki
{
    public class OzLegoFileSystemCommand
    {
        /// <summary>
        /// The setter is protected, so only the subclass constructors set the type.
        /// </summary>
        public OzLegoFileSystemType Type { get; protected set; }
    }
    
    
    public class OzLegoFileSystemReadDir : OzLegoFileSystemCommand
    {
        public string Request;

        public OzLegoFileSystemReadDir(string request)
        {
            Type = OzLegoFileSystemType.ReadDirectory;
            Request = request;
        }
    }

    public class OzLegoFileSystemUpload : OzLegoFileSystemCommand
    {
        public string SourceFilePath; 
        public string DestPath;
        /// <summary>
        /// Stays null when the two-argument constructor is used.
        /// </summary>
        public IOzFileSystemProvider ToLego; 

        public OzLegoFileSystemUpload(string sourceFilePath, string destPath)
        {
            Type = OzLegoFileSystemType.FileUpload;

            SourceFilePath = sourceFilePath;
            DestPath = destPath;
        }

        /// <summary>
        /// Chains to the two-argument constructor for the type and paths, then adds the target
        /// provider.
        /// </summary>
        public OzLegoFileSystemUpload(string sourceFilePath, string destPath, IOzFileSystemProvider toLego) : this(sourceFilePath, destPath)
        {
            ToLego = toLego;
        }
    }

    /// <summary>
    /// Holds one of two sources: a file at SourceFilePath, or bytes in FileData written to
    /// DestinationFilePath. The other source field stays null.
    /// </summary>
    public class OzLegoFileSystemDownLoad : OzLegoFileSystemCommand
    {
        public string SourceFilePath;
        public string DestinationFilePath;
        public byte[] FileData;
        public bool DeleteAfterCopy;
        /// <summary>
        /// Only the byte-array constructor can set this to true.
        /// </summary>
        public bool IsLCD = false;
        
        /// <summary>
        /// The path form: FileData stays null and IsLCD false.
        /// </summary>
        public OzLegoFileSystemDownLoad(string sourceFilePath, string destinationFilePath, bool deleteAfterCopy)
        { 
            Type = OzLegoFileSystemType.FileDownLoad;
            SourceFilePath = sourceFilePath;
            DestinationFilePath = destinationFilePath;
            DeleteAfterCopy = deleteAfterCopy;
        }

        /// <summary>
        /// The byte form: SourceFilePath stays null.
        /// </summary>
        public OzLegoFileSystemDownLoad(string destinationFilePath, byte[] fileData, bool isLCD, bool deleteAfterCopy)
        {
            Type = OzLegoFileSystemType.FileDownLoad;
            DestinationFilePath = destinationFilePath;
            FileData = fileData;
            IsLCD = isLCD;
            DeleteAfterCopy = deleteAfterCopy;
        }
    }

    public class OzLegoFileSystemCreateDir : OzLegoFileSystemCommand
    {
        public string Request;

        public OzLegoFileSystemCreateDir(string request)
        {
            Type = OzLegoFileSystemType.CreateDir;
            Request = request;
        }  
    }
    
    public class OzLegoFileSystemDelete : OzLegoFileSystemCommand
    {
        public string Request;

        public OzLegoFileSystemDelete(string request)
        {
            Type = OzLegoFileSystemType.Delete;
            Request = request;
        }  
    }
}
