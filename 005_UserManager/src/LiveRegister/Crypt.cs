/*
 * Encrypts and decrypts byte arrays with AES-256 through the Windows CryptoAPI in advapi32, and
 * wraps that in string helpers that convert between UTF-8 text and Base64 ciphertext. Crypt keeps
 * one provider handle, one imported key handle and one key blob in static fields. Init fills these
 * lazily, and Encrypt and Decrypt reuse them, so every operation in the process shares the same
 * key. CryptEncoding calls Crypt and turns either a false result or a thrown exception into a
 * message string.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace LiveRegister
{
    internal static class Crypt
    {
        /// <summary>
        /// Mirrors the CryptoAPI blob header, but it is only measured with Marshal.SizeOf to size
        /// the key blob stream, so its layout must stay 1+1+2+4 = 8 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct PUBLICKEYSTRUC
        {
            public byte bType;
            public byte bVersion;
            public UInt16 reserved;
            public UInt32 aiKeyAlg;
        }

        // Key store constants.
        private static readonly UInt32 PROV_RSA_AES = 24;
        /// <summary>
        /// Asks for a context with no persisted key container, which is why Init passes null as the
        /// container name.
        /// </summary>
        private static readonly UInt32 CRYPT_VERIFYCONTEXT = 0xF0000000; // used CryptAcquireContext
        private static readonly Byte PLAINTEXTKEYBLOB = 0x8;
        private static readonly UInt32 ALG_CLASS_DATA_ENCRYPT = (3 << 13);
        private static readonly UInt32 ALG_TYPE_BLOCK = (3 << 9);
        private static readonly UInt32 ALG_SID_AES_256 = 16;
        /// <summary>
        /// Combines the class, type and sub-id bits: 0x6000 | 0x600 | 0x10 = 0x6610.
        /// </summary>
        private static readonly UInt32 CALG_AES_256 = (ALG_CLASS_DATA_ENCRYPT | ALG_TYPE_BLOCK | ALG_SID_AES_256);
        private static readonly UInt32 CRYPT_EXPORTABLE = 0x1;


        // Local crypt state
        private static IntPtr LRCryptProv = IntPtr.Zero;
        /// <summary>
        /// Set together with LRCryptProv by Init, and reset to zero with it on any failure.
        /// </summary>
        private static IntPtr LRCryptKey = IntPtr.Zero;
        private static byte[] LRKeyBLOB = null;
        /// <summary>
        /// Holds the Win32 error code from the most recent failed CryptoAPI call. Successful calls
        /// do not reset it, so it can hold an older code.
        /// </summary>
        private static int LRLastError = 0;

        // Winapi imports
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        static extern bool CryptAcquireContext(ref IntPtr hProv, string pszContainer, string pszProvider, UInt32 dwProvType, UInt32 dwFlags);

        [DllImport("advapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        static extern bool CryptReleaseContext(IntPtr hProv, UInt32 dwFlags);

        [DllImport("advapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        static extern bool CryptContextAddRef(IntPtr hProv, IntPtr pdwReserved, UInt32 dwFlags);

        [DllImport("advapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        static extern bool CryptImportKey(IntPtr hProv, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U1, SizeParamIndex = 2)][In] byte[] pbData, Int32 dwDataLen, IntPtr hPubKey, UInt32 dwFlags, ref IntPtr phKey);

        [DllImport("advapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        static extern bool CryptDestroyKey(IntPtr hKey);

        [DllImport("advapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        static extern bool CryptEncrypt(IntPtr hKey, IntPtr hHash, [MarshalAs(UnmanagedType.Bool)] bool Final, UInt32 dwFlags, IntPtr pbData, ref UInt32 pdwDataLen, UInt32 dwBufLen);

        [DllImport("advapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        static extern bool CryptDecrypt(IntPtr hKey, IntPtr hHash, [MarshalAs(UnmanagedType.Bool)] bool Final, UInt32 dwFlags, IntPtr pbData, ref UInt32 pdwDataLen);

        //// Local functions
        public static bool Init()
        {
            // Builds the key blob once, then acquires the provider and imports the key once. Later
            // calls see LRCryptProv nonzero and return true, while a failed attempt leaves it zero
            // so the next call retries.
            bool res = false;

            // The blob is the header (8 bytes), the key length (4) and 32 key bytes, 44 bytes in
            // all, which is the layout CryptImportKey expects for a plaintext key blob.
            if (LRKeyBLOB == null) // init key BLOB
            {
                // Create plaintext key BLOB
                using (MemoryStream mKeyBlob = new MemoryStream(Marshal.SizeOf(typeof(PUBLICKEYSTRUC)) + Marshal.SizeOf(typeof(UInt32)) + 32))
                {
                    using (BinaryWriter bKeyBlob = new BinaryWriter(mKeyBlob))
                    {
                        bKeyBlob.Write(PLAINTEXTKEYBLOB);   // bType
                        bKeyBlob.Write((byte)2);    // Version
                        bKeyBlob.Write((UInt16)0);  // reserved
                        bKeyBlob.Write(CALG_AES_256);   // aiKeyAlg
                        // Must equal the number of key bytes written next; 32 bytes is the AES-256
                        // key size.
                        bKeyBlob.Write((UInt32)32);   // keyLen
                        byte[] pk = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 }; // placeholder key
                        bKeyBlob.Write(pk);   // key value
                        LRKeyBLOB = mKeyBlob.ToArray();
                    }
                }
            }

            if (LRCryptProv == IntPtr.Zero)
            {
                if (CryptAcquireContext(ref LRCryptProv, null, null, PROV_RSA_AES, CRYPT_VERIFYCONTEXT))
                {
                    // Raises the context's reference count, so from here on a failure must release
                    // the context twice.
                    if (CryptContextAddRef(LRCryptProv, IntPtr.Zero, 0))
                    {
                        if (CryptImportKey(LRCryptProv, LRKeyBLOB, LRKeyBLOB.Length, IntPtr.Zero, CRYPT_EXPORTABLE, ref LRCryptKey))
                        {
                            res = true;
                        }
                        else
                        {
                            LRLastError = Marshal.GetLastWin32Error();
                            // The two releases balance the acquire and the AddRef above.
                            CryptReleaseContext(LRCryptProv, 0);
                            CryptReleaseContext(LRCryptProv, 0);
                            // Both handles are zeroed so the next Init call starts over instead of
                            // seeing a half-initialised state.
                            LRCryptKey = IntPtr.Zero;
                            LRCryptProv = IntPtr.Zero;
                        }
                    }
                    else
                    {
                        LRLastError = Marshal.GetLastWin32Error();
                        CryptReleaseContext(LRCryptProv, 0);
                        LRCryptKey = IntPtr.Zero;
                        LRCryptProv = IntPtr.Zero;
                    }
                }
                else
                {
                    LRLastError = Marshal.GetLastWin32Error();
                    LRCryptKey = IntPtr.Zero;
                    LRCryptProv = IntPtr.Zero;
                }
            }
            else
            {
                res = true;
            }

            return res;
        }

        public static bool Encrypt(byte[] bData, ref byte[] bEncryptedData, ref UInt32 dwDataLen)
        {
            // dwDataLen is the number of plaintext bytes to read from bData and must not exceed
            // its length. On success it is replaced by the ciphertext length, and bEncryptedData
            // gets a new array of that size.
            bool res = false;

            if ((bData != null) && Init())
            {
                UInt32 lastDataLen = dwDataLen;
                // A first call with a null data pointer only reports in lastDataLen the size the
                // ciphertext needs. For example, 20 bytes of input need 32, because the final
                // block is padded to the 16-byte AES block.
                if (CryptEncrypt(LRCryptKey, IntPtr.Zero, true, 0, IntPtr.Zero, ref lastDataLen, 0))
                {
                    // The buffer must hold both the plaintext copied in and the larger ciphertext
                    // written back in place.
                    UInt32 dwBufLen = (lastDataLen > dwDataLen) ? lastDataLen : dwDataLen;
                    IntPtr unmanagedData = Marshal.AllocHGlobal((int)dwBufLen);
                    Marshal.Copy(bData, 0, unmanagedData, (int)dwDataLen);
                    if (CryptEncrypt(LRCryptKey, IntPtr.Zero, true, 0, unmanagedData, ref dwDataLen, dwBufLen))
                    {
                        bEncryptedData = new byte[(int)dwDataLen];
                        Marshal.Copy(unmanagedData, bEncryptedData, 0, (int)dwDataLen);
                        res = true;
                    }
                    else
                    {
                        LRLastError = Marshal.GetLastWin32Error();
                    }
                    Marshal.FreeHGlobal(unmanagedData);
                }
                else
                {
                    LRLastError = Marshal.GetLastWin32Error();
                }
            }

            return res;
        }

        public static bool Decrypt(byte[] bData, ref byte[] bDecryptedData, ref UInt32 dwDataLen)
        {
            // dwDataLen is the ciphertext length read from bData. Decryption runs in place in an
            // unmanaged buffer of that size, which is enough because removing padding only shrinks
            // the data. dwDataLen comes back as the plaintext length.
            bool res = false;

            if ((bData != null) && Init())
            {
                IntPtr unmanagedData = Marshal.AllocHGlobal((int)dwDataLen);
                Marshal.Copy(bData, 0, unmanagedData, (int)dwDataLen);
                // With Final set to true the provider checks and strips the padding, so bad
                // padding makes this call fail and sets LRLastError.
                if (CryptDecrypt(LRCryptKey, IntPtr.Zero, true, 0, unmanagedData, ref dwDataLen))
                {
                    bDecryptedData = new byte[(int)dwDataLen];
                    Marshal.Copy(unmanagedData, bDecryptedData, 0, (int)dwDataLen);
                    res = true;
                }
                else
                {
                    LRLastError = Marshal.GetLastWin32Error();
                }
                Marshal.FreeHGlobal(unmanagedData);
            }

            return res;
        }

        /// <summary>
        /// Exposes the code stored by the last failed call in Crypt; CryptEncoding reads it to
        /// build its error messages.
        /// </summary>
        public static int LastWin32Error
        {
            get
            {
                return LRLastError;
            }
        }
    }

    /// <summary>
    /// Acts as a string front end for Crypt. Result is first set to an empty string, then to the
    /// converted text on success or to an error message naming ValueDesc on failure. The bool
    /// return is the only way to tell which.
    /// </summary>
    internal static class CryptEncoding
    {
        // Utilities
        public static bool Decrypt(string Value, string ValueDesc, ref string Result)
        {
            bool res = false;
            Result = "";
            try
            {
                // Invalid Base64 throws FormatException, which the catch below turns into a
                // message.
                byte[] bData = Convert.FromBase64String(Value);
                byte[] bDecryptedData = null;
                UInt32 dwDataLen = (UInt32)bData.Length;

                if (Crypt.Decrypt(bData, ref bDecryptedData, ref dwDataLen))
                {
                    Result = Encoding.UTF8.GetString(bDecryptedData);
                    res = true;
                }
                else
                {
                    res = false;
                    // A failure inside Crypt throws nothing, so the Win32 code in brackets is the
                    // only detail given.
                    Result = "An error occurred decrypting " + ValueDesc + " [" + Crypt.LastWin32Error + "]";
                }
            }
            catch (Exception e)
            {
                res = false;
                Result = "An error occurred decrypting " + ValueDesc + ": " + e.Message;
            }
            return res;
        }

        public static bool Encrypt(string Value, string ValueDesc, ref string Result)
        {
            bool res = false;
            Result = "";
            try
            {
                // A null Value throws here and ends up in the catch block as a message.
                byte[] bData = Encoding.UTF8.GetBytes(Value);
                byte[] bEncryptedData = null;
                // The full UTF-8 byte count is passed, so Crypt reads all of bData.
                UInt32 dwDataLen = (UInt32)bData.Length;

                if (Crypt.Encrypt(bData, ref bEncryptedData, ref dwDataLen))
                {
                    // This Base64 output is what Decrypt above expects as its input.
                    Result = Convert.ToBase64String(bEncryptedData);
                    res = true;
                }
                else
                {
                    res = false;
                    Result = "An error occurred encrypting " + ValueDesc + " [" + Crypt.LastWin32Error + "]";
                }
            }
            catch (Exception e)
            {
                res = false;
                Result = "An error occurred encrypting " + ValueDesc + ": " + e.Message;
            }
            return res;
        }
    }
}
