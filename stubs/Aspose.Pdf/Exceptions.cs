// Stand-in for Aspose.Pdf.Exceptions (not to be used): the exception types PDFVZOffice catches.
using System;

namespace Aspose.Pdf.Exceptions
{
    public class PdfException : Exception
    {
        /// <summary>
        /// This type and each type below have only the message constructor here, while Aspose's
        /// PdfException also has a constructor that takes an inner exception.
        /// </summary>
        public PdfException(string message) : base(message)
        {
        }
    }

    public class InvalidPasswordException : PdfException
    {
        public InvalidPasswordException(string message) : base(message)
        {
        }
    }

    public class EmptyValueException : PdfException
    {
        public EmptyValueException(string message) : base(message)
        {
        }
    }

    public class FontNotFoundException : PdfException
    {
        public FontNotFoundException(string message) : base(message)
        {
        }
    }

    public class IncorrectFontUsageException : PdfException
    {
        public IncorrectFontUsageException(string message) : base(message)
        {
        }
    }

    public class InvalidCgmFileFormatException : PdfException
    {
        public InvalidCgmFileFormatException(string message) : base(message)
        {
        }
    }

    public class InvalidFormTypeOperationException : PdfException
    {
        public InvalidFormTypeOperationException(string message) : base(message)
        {
        }
    }

    public class InvalidPdfFileFormatException : PdfException
    {
        public InvalidPdfFileFormatException(string message) : base(message)
        {
        }
    }

    public class InvalidFileFormatException : PdfException
    {
        public InvalidFileFormatException(string message) : base(message)
        {
        }
    }

    public class InvalidValueFormatException : PdfException
    {
        public InvalidValueFormatException(string message) : base(message)
        {
        }
    }

    public class UnsupportedFontTypeException : PdfException
    {
        public UnsupportedFontTypeException(string message) : base(message)
        {
        }
    }
}
