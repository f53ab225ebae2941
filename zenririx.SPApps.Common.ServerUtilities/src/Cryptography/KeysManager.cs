/*
 * Keeps a file-backed list of RSA key pairs, one per KeysType, and renews them yearly. The
 * constructor loads the file once. An empty file gets a fresh Crypt and Sign pair, and any loaded
 * entry past its Expires time is replaced by a new pair of the same type. The file is rewritten
 * only when keys were created or replaced. Keys are stored as serialized RSAParameters strings,
 * which RSAManager turns back into providers.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace zenririx.SPApps.Common.ServerUtilities.Cryptography
{
    /// <summary>
    /// Contains information about the keys used for encryption and signing
    /// </summary>
    [Serializable]
    public class KeysConfiguration
    {
        public KeysConfiguration()
        { }
        
        //=== RSA Public key Serialized object
        public string Public { get; set; }

        //=== RSA Private key Serialized object
        public string Private { get; set; }

        //=== When this configuration is expired
        public DateTime Expires { get; set; }

        //=== The type of the keys
        public KeysType Type { get; set; }
    }

    /// <summary>
    /// Manages the RSA keys used for encryption and signing. 
    /// Checks if the configuration expires and generates new keys if it does
    /// </summary>
    public class KeysManager
    {
        private readonly string configFilePath;
        /// <summary>
        /// Filled by CheckConfig from the constructor, so the public methods see the loaded or
        /// generated list.
        /// </summary>
        private System.Collections.Generic.List<KeysConfiguration> _configurationKeys = null;

        public KeysManager(string filePath)
        {
            configFilePath = filePath;
            CheckConfig();
        }

        public KeysConfiguration GetKeysByType(KeysType type)
        {
            // Returns the first entry of the requested type, or null when the list holds none of
            // that type.
            return _configurationKeys.FirstOrDefault(k => k.Type == type);
        }

        public System.Collections.Generic.List<KeysConfiguration> GetKeys()
        {
            // Returns the live list, not a copy, so changes made by callers affect this manager
            // but are never written to the file.
            return _configurationKeys;
        }

        private void CheckConfig()
        {
            if (_configurationKeys != null)
                return;

            // File.ReadAllText throws if the file does not exist, so the file must already be
            // present, even if it is empty.
            string fileContents = File.ReadAllText(configFilePath);

            if (string.IsNullOrEmpty(fileContents))
            {
                InitializeKeys();
                WriteFile();
                return;
            }

            _configurationKeys = Serializer.Deserialize<System.Collections.Generic.List<KeysConfiguration>>(fileContents);
            
            bool modified = false;

            for (int i = 0; i < _configurationKeys.Count; i++)
            {
                // Compared with local time, matching the DateTime.Now used when keys are
                // generated; an entry that expired one second ago is regenerated here.
                if (_configurationKeys[i].Expires <= DateTime.Now)
                {
                    _configurationKeys[i] = GenerateKeys(_configurationKeys[i].Type);
                    modified = true;
                }
            }
            
            if (modified)
                WriteFile();
        }

        private void WriteFile()
        {
            string configurationSerialized = Serializer.Serialize(_configurationKeys);
            File.WriteAllText(configFilePath, configurationSerialized);
        }

        /// <summary>
        /// Generate new keys pair (public and private key)
        /// </summary>
        private KeysConfiguration GenerateKeys(KeysType type)
        {
            KeysConfiguration configuration = new KeysConfiguration();

            using (RSACryptoServiceProvider rsaProvider = new RSACryptoServiceProvider(2048))
            {
                RSAParameters rsaParametersPublic = rsaProvider.ExportParameters(false);
                // Passing true also exports the private exponent and prime factors, so Private can
                // decrypt and sign while Public can only encrypt.
                RSAParameters rsaParametersPrivate = rsaProvider.ExportParameters(true);

                configuration.Public = Serializer.Serialize(rsaParametersPublic);
                configuration.Private = Serializer.Serialize(rsaParametersPrivate);
                configuration.Expires = DateTime.Now.AddYears(1);
                configuration.Type = type;

                return configuration;
            }
        }

        private void InitializeKeys()
        {
            _configurationKeys = new System.Collections.Generic.List<KeysConfiguration>
            {
                GenerateKeys(KeysType.Crypt),
                GenerateKeys(KeysType.Sign)
            };
        }
    }

}
