/*
 * Keeps containers as AES-encrypted files under Application.persistentDataPath, one file per
 * container, user and application. Saving turns the object into Manager's serialized string,
 * encodes it as UTF-8, encrypts it and writes the bytes, and loading reverses each step. A missing
 * or unreadable file, or one that fails to decrypt, comes back as null. Every method runs
 * synchronously, so the handler is called before it returns. OnLoad must run first because it sets
 * _pw, which together with _salt derives the AES key and IV.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

using UnityEngine;
using Norvelia.Core.Client.Modules;
using Norvelia.Core.Shared.Utilities;
using static Norvelia.Data;

namespace Norvelia.Core.Client.Modules.Data
{
    public class LocalData : IData, IModule
    {
        /// <summary>
        /// Set by OnLoad from ApplicationId. OnLoad leaves it alone once it has a value, so the
        /// first derived password stays.
        /// </summary>
        private string _pw = "";
        /// <summary>
        /// Fed with _pw to the key derivation in both Encrypt and Decrypt. A file written with
        /// different bytes here, or with another _pw, fails to decrypt and loads as null.
        /// </summary>
        private byte[] _salt = Encoding.ASCII.GetBytes("SALT_PLACEHOLDER");

        DataTypes IData.Type { get { return DataTypes.Local; } }

        #region Public Functions

        // special version to allow specifying user and application id
        // incase another game/app has set public data
        public void LoadContainer<T>(string userId, string applicationId, string container, Action<string, T> responseHandler) where T : class
        {
            byte[] serialized = null;

            // The file name is built from container, userId and applicationId joined with no
            // separator, then passed through a string extension with the joined length. Example:
            // "save", "u1" and "app" give "saveu1app" with length 9, and the file is that result
            // plus ".kiz".
            var metaKey = string.Format("{0}{1}{2}", container, userId, applicationId);
            var path = string.Format("{0}/{1}.kiz", Application.persistentDataPath, metaKey.ObfuscateStringAlpha(metaKey.Length));

            if (File.Exists(path))
            {
                // A read error is logged and leaves serialized null, the same as a missing file.
                try
                {
                    serialized = File.ReadAllBytes(path);
                }
                catch (Exception e)
                {
                    Debug.LogErrorFormat("Unable to load container [{0}] Error:[{1}]", container, e.ToString());
                }
            }

            if (responseHandler != null)
            {
                // null passes unchanged through Decrypt and Deserialize, so the handler gets null
                // for a missing, unreadable or undecryptable file.
                responseHandler(container, Deserialize<T>(Decrypt(serialized)));
            }
        }

        public void LoadContainer<T>(string container, Action<string, T> responseHandler) where T : class
        {
            // Uses the same key as SaveContainer, Utils.LocalUserId plus the configured
            // application, so this reads what SaveContainer writes.
            LoadContainer<T>(Utils.LocalUserId, Manager.Settings.ApplicationId, container, responseHandler);
        }

        /// <summary>
        /// Get data from the globally shared meta container.
        /// </summary>
        public void LoadMetaContainer<T>(string container, Action<string, T> responseHandler) where T : class
        {
            // An empty user id makes the key just container plus applicationId.
            LoadContainer<T>("", Manager.Settings.ApplicationId, container, responseHandler);
        }

        public void SaveContainer<T>(string container, T data, Action<string, bool> responseHandler) where T : class
        {
            bool saved = false;

            var metaKey = string.Format("{0}{1}{2}", container, Utils.LocalUserId, Manager.Settings.ApplicationId);
            var path = string.Format("{0}/{1}.kiz", Application.persistentDataPath, metaKey.ObfuscateStringAlpha(metaKey.Length));

            try
            {
                Debug.LogFormat("Saving data for container [{0}] to [{1}]", container, path);
                // Encrypt gives null for null data or an empty serialization, and
                // File.WriteAllBytes throws on null, so that case lands in the catch and reports
                // false.
                File.WriteAllBytes(path, Encrypt(Serialize(data)));
                saved = true;
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("Unable to save container [{0}] Error:[{1}]", container, e.ToString());
            }

            if (responseHandler != null)
            {
                responseHandler(container, saved);
            }
        }

        public void DeleteContainer(string container, Action<string, bool> responseHandler)
        {
            // Starts true so that a missing file counts as deleted; only a failed File.Delete
            // reports false.
            bool saved = true;

            var metaKey = string.Format("{0}{1}{2}", container, Utils.LocalUserId, Manager.Settings.ApplicationId);
            var path = string.Format("{0}/{1}.kiz", Application.persistentDataPath, metaKey.ObfuscateStringAlpha(metaKey.Length));

            if (File.Exists(path))
            {
                try
                {
                    File.Delete(path);
                }
                catch (Exception e)
                {
                    Debug.LogErrorFormat("Unable to delete container [{0}] Error:[{1}]", container, e.ToString());
                    saved = false;
                }
            }

            if (responseHandler != null)
            {
                responseHandler(container, saved);
            }
        }

		#endregion // Public Functions

        #region IModule Functions

        public void OnLoad()
        {
            if (_pw.Length == 0)
            {
                // The password comes from ApplicationId alone, so changing ApplicationId makes
                // earlier files fail to decrypt.
                _pw = Manager.Settings.ApplicationId.ObfuscateString(Manager.Settings.ApplicationId.Length);
            }
        }

        public void OnUnload() { }

		#endregion // IModule Functions

		#region Private Functions

        private byte[] Encrypt(byte[] input)
        {
            if (input == null || input.Length == 0)
            {
                return null;
            }

            // The derivation is deterministic from _pw and _salt, so Decrypt repeats these two
            // GetBytes calls in the same order. The first gives the key (32 bytes at AesManaged's
            // default 256 bits) and the second the IV (16 bytes for the 128-bit block).
            Rfc2898DeriveBytes rfc = new Rfc2898DeriveBytes(_pw, _salt);

            // Encrypt the data.
            Aes aes = new AesManaged();
            aes.Key = rfc.GetBytes(aes.KeySize / 8);
            aes.IV = rfc.GetBytes(aes.BlockSize / 8);

            using (MemoryStream encryptionStream = new MemoryStream())
            {
                // Only the Write is inside this using. The return below runs after the
                // CryptoStream is disposed, which writes the final padded block, so ToArray gets
                // the whole ciphertext.
                using (CryptoStream encrypt = new CryptoStream(encryptionStream, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    encrypt.Write(input, 0, input.Length);
                    return encryptionStream.ToArray();
            }
        }

        private byte[] Decrypt(byte[] input)
        {
            if (input == null || input.Length == 0)
            {
                return null;
            }

            Rfc2898DeriveBytes rfc = new Rfc2898DeriveBytes(_pw, _salt);

            // Decrypt the data.
            Aes aes = new AesManaged();
            aes.Key = rfc.GetBytes(aes.KeySize / 8);
            aes.IV = rfc.GetBytes(aes.BlockSize / 8);

            using (MemoryStream encryptionStream = new MemoryStream())
            {
                try
                {
                    using (CryptoStream encrypt = new CryptoStream(encryptionStream, aes.CreateDecryptor(), CryptoStreamMode.Write))
                        encrypt.Write(input, 0, input.Length);
                }
                catch (CryptographicException)
                {
                    // A wrong key or corrupt data throws when the stream is disposed, and gives
                    // null, as a missing file does.
                    return null;
                }

                // Reads the result after the CryptoStream's using ends, so the padding has been
                // processed.
                return encryptionStream.ToArray();
            }
        }

		private byte[] Serialize<T>(T obj) where T : class
        {
            if (obj == null) return null;

            return System.Text.Encoding.UTF8.GetBytes(Manager.Serialize(obj));
        }

        private T Deserialize<T>(byte[] data) where T : class
        {
            // null bytes, from a missing file or a failed decrypt, give a null T.
            if (data == null) return null;

            return Manager.Deserialize<T>(System.Text.Encoding.UTF8.GetString(data));
        }

		#endregion // Private Functions
    }
}
