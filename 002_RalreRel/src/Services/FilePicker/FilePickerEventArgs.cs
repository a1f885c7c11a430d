/*
 * Event data for a picked file: its bytes, plus an optional name and path. Each longer constructor
 * chains to the shorter one, so any value not passed stays null.
 */
using System;

namespace RalreRel.Services.FilePicker
{
    public class FilePickerEventArgs : EventArgs
    {
        public FilePickerEventArgs()
        {
        }

        public FilePickerEventArgs(byte[] fileByte)
        {
            FileByte = fileByte;
        }

        public FilePickerEventArgs(byte[] fileByte, string fileName)
            : this(fileByte)
        {
            FileName = fileName;
        }

        public FilePickerEventArgs(byte[] fileByte, string fileName, string filePath)
            : this(fileByte, fileName)
        {
            FilePath = filePath;
        }

        public byte[] FileByte { get; set; }
        public string FileName { get; set; }
        public string FilePath { get; set; }
    }
}
