/*
 * Decides whether a file on disk is a PDF by comparing its first four bytes with the PDF header
 * signature, then maps that answer to a MIME type or an extension.
 */
using System;
using System.IO;
using PstSplit;

namespace PDF_Split_and_Merge.Models
{
    public static class MimeDetectionService
    {
        /// <summary>
        /// The four header bytes a PDF must start with, compared in order.
        /// </summary>
        private static readonly byte[] PdfSignature = new byte[]
        {
            0x25, 0x50, 0x44, 0x46 // %PDF
        };

        // --------------------------------------------------------
        // Detect MIME Type
        // --------------------------------------------------------
        public static string DetectMimeType(string filePath)
        {
            // A missing, unreadable or non-PDF file all fall back to the generic binary MIME type.
            if (!IsPdf(filePath))
                return "application/octet-stream";

            return "application/pdf";
        }

        // --------------------------------------------------------
        // Detect File Extension
        // --------------------------------------------------------
        public static string DetectFileExtension(string filePath)
        {
            // Non-PDF input yields an empty extension rather than null.
            if (!IsPdf(filePath))
                return string.Empty;

            return "pdf";
        }

        // --------------------------------------------------------
        // PDF Validation
        // --------------------------------------------------------
        private static bool IsPdf(string filePath)
        {
            if (!File.Exists(filePath))
                return false;

            try
            {
                using FileStream fs = File.OpenRead(filePath);

                // Files shorter than the signature are rejected before reading, so a two-byte file
                // never reaches the comparison.
                if (fs.Length < PdfSignature.Length)
                    return false;

                byte[] header = new byte[PdfSignature.Length];
                fs.Read(header, 0, header.Length);

                return header.SequenceEqual(PdfSignature);
            }
            catch
            {
                // Any I/O failure, such as a locked file or denied access, is reported as "not a
                // PDF" instead of being thrown.
                return false;
            }
        }
    }
}
