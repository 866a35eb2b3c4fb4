/*
 * Lets a player keep a notes text per army, optionally encrypted with a password, and saves or
 * loads it as XML; the file also holds WPF validation rules for dates, URLs, bools and bounded
 * integers. SecretsDlg edits a clone of a BcSecrets and copies it back into the original only
 * after every bound field validates. BcSecrets wraps one BcSecret and two static password slots,
 * chosen by army id, that all dialogs share. BcSecret keeps a SHA-256 hash of the plain text and
 * AES-encrypts it into Base64, tagging the plain text with a fixed preamble so that a wrong
 * password is detected on decryption.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Text;
using System.Windows.Controls.Primitives;
using System.Windows.Resources;
using System.Windows.Interop;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Globalization;
using System.Windows.Shell;
using System.Runtime.CompilerServices;
using System.Linq;
using System.Xml.Linq;

namespace lanbevo
{
    public class ShortDateValidationRule : ValidationRule
    {

        /// <summary>
        /// Parses with DateTime.TryParse under the current culture, not the cultureInfo argument; a
        /// non-string value makes the cast throw rather than fail validation.
        /// </summary>
        public override ValidationResult Validate(object value,
            System.Globalization.CultureInfo cultureInfo)
        {
            DateTime dt;
            dt = new DateTime();

            // Attempt conversion
            if (!DateTime.TryParse((string)value, out dt))
                return new ValidationResult(false, "Not a valid date.");

            // Valid date time
            return new ValidationResult(true, null);
        }
    }

    public class URLValidationRule : ValidationRule
    {

        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            var str = (string)value;
            try
            {
                // Only absolute URIs pass: a relative string such as "abc" or a null value throws,
                // and any exception becomes a failed result.
                new Uri(str);
                return new ValidationResult(true, null);
            }
            catch
            {
                return new ValidationResult(false, "Not a valid URL.");
            }
        }

    }

 
    /// <summary>
    /// Accepts exactly one bool value: true when FalseIsValid is false, false when it is true.
    /// </summary>
    public class BoolValidationRule : ValidationRule
    {
        private bool falseIsValid = false;
        public bool FalseIsValid
        {
            get { return falseIsValid; }
            set { falseIsValid = value; }
        }


        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            bool ok = false;
            // Null and non-bool values leave ok false, so they always fail.
            if (value != null && value is bool)
            {
                if (((bool)value) == false)
                    ok = falseIsValid;
                else
                    ok = !falseIsValid;
            }

            if (!ok)
                return new ValidationResult(false, "Not valid.");

            return new ValidationResult(true, null);
        }
    }

    public class IntValidationRule : ValidationRule
    {
        private int minValue = int.MinValue;
        public int MinValue
        {
            get { return minValue; }
            set { minValue = value; }
        }

        private int maxValue = int.MaxValue;
        public int MaxValue
        {
            get { return maxValue; }
            set { maxValue = value; }
        }

        /// <summary>
        /// With MinValue 1 and MaxValue 10, "0" parses but fails with "Must be from 1 to 10."; "x"
        /// fails parsing; "10" passes because both bounds are inclusive.
        /// </summary>
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            int i;
            // The value is turned into text first, so both strings and boxed numbers are accepted,
            // parsed with the binding's culture.
            if (value == null || !int.TryParse(value.ToString(), NumberStyles.Integer, cultureInfo, out i))
                return new ValidationResult(false, "Not a whole number.");

            if (i < minValue || i > maxValue)
                return new ValidationResult(false, String.Format("Must be from {0} to {1}.", minValue, maxValue));

            return new ValidationResult(true, null);
        }
    }

    /// <summary>
    /// Interaction logic for secrets.xaml
    /// </summary>
    public partial class SecretsDlg : Window
    {

        /// <summary>
        /// The caller's object, changed only when OK succeeds.
        /// </summary>
        private BcSecrets secrets;
        /// <summary>
        /// Clone bound to the window; encrypting or decrypting changes only this copy until OK.
        /// </summary>
        private BcSecrets working;
        private string ownerName;
        private int armyID;

        public SecretsDlg(BcSecrets s, string on, int id )
        {
            ownerName = on;
            armyID = id;
            secrets = s;
            working = (BcSecrets)secrets.Clone();

            InitializeComponent();
            this.Title = "Notes for " + ownerName;
            // Binding to the clone's BcSecret lets the notes text and encryption state refresh in
            // place when it encrypts or decrypts.
            this.DataContext = working.MainSecret;
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any exception from the field check or the copy is shown to the user and the
                // dialog stays open.
                BcCommonUtils.CheckAllFieldsAreValid(this);
                // Copies values into the original's existing BcSecret instance, so anything bound
                // to it sees the change.
                secrets.CopyFrom(working);
                DialogResult = true;
            }
            catch (Exception x)
            {
                BcMessageBox.ShowError(this,x.Message.ToString());
            }
 
        }

        
        /// <summary>
        /// Army id 0 uses slot A and any other id uses slot B; a cached password is used without
        /// asking, otherwise the user is prompted, and a cancelled or closed prompt returns false.
        /// </summary>
        private bool GetPassword(ref string password)
        {
            bool ret = false;
            if (armyID == 0)
                password = BcSecrets.PasswordA;
            else
                password = BcSecrets.PasswordB;

            // Ask
            if (password == null)
            {
                var dlg = new PasswordDlg();
                dlg.Owner = this;
                var b = dlg.ShowDialog();
                ret = b.HasValue ? b.Value : false;
                if (ret)
                    password = dlg.Password;
                
            }
            else
                ret = true;


            return ret;
        }

        /// <summary>
        /// Returns false when there is no text or no password, true when encryption throws, and
        /// false after success; the click handler ignores the result.
        /// </summary>
        private bool Try_Encrypt()
        {
            bool cancel = true;
            string password = null;
            if (working.MainSecret.IsEmpty)
            {
                BcMessageBox.ShowError(this, "There is no secret to Encrypt");
                return false;
            }

            if (!GetPassword(ref password))
                return false;

            try
            {
                working.MainSecret.Encrypt(password);
                cancel = false;
                // Caching the password only after success means later encrypt or decrypt calls for
                // this army skip the prompt.
                BcSecrets.SavePassword(armyID, password);
            }
            catch (Exception x)
            {
                // Dropping the cached password means the next attempt asks the user again instead
                // of reusing the failing one.
                BcSecrets.ClearPassword(armyID);
                BcMessageBox.ShowError(this, x.Message.ToString());
            }
            
            return cancel;
        }

        private void Button_Click_Encrypt(object sender, RoutedEventArgs e)
        {
            Try_Encrypt();

        }
        /// <summary>
        /// Same flow as Try_Encrypt; a wrong password clears the cache so the user is asked again
        /// next time.
        /// </summary>
        private bool Try_Decrypt()
        {
            bool cancel = true;
            string password = null;
            if (working.MainSecret.IsEmpty)
            {
                BcMessageBox.ShowError(this, "There is no secret to Decrypt");
                return false;
            }

            if (!GetPassword(ref password))
                return false;

            try
            {
                working.MainSecret.Decrypt(password);
                cancel = false;
                BcSecrets.SavePassword(armyID, password);
            }
            catch (Exception x)
            {
                BcSecrets.ClearPassword(armyID);
                BcMessageBox.ShowError(this, x.Message.ToString());
            }
            return cancel;
        }

        private void Button_Click_Decrypt(object sender, RoutedEventArgs e)
        {
            Try_Decrypt();
        }
    }


    /// <summary>
    /// Holds one notes text plus its encryption flag and hash. While unencrypted, Hash follows the
    /// text; after Encrypt it still holds the plain text's hash, because the flag is set before the
    /// ciphertext is stored.
    /// </summary>
    public class BcSecret : BcNotifyable, ICloneable
    {

        #region Data

        /// <summary>
        /// Prepended to the text before hashing and encryption; Decrypt checks for it to detect a
        /// wrong password.
        /// </summary>
        private const string PREAMBLE = "BCSECRET";

        private String _hash;

        /// <summary>
        /// Hash read from the file or kept at encryption time, while Hash is recomputed from the
        /// current text.
        /// </summary>
        private String _orighash;
        public String OrigHash
        {

            get
            {
                return _orighash;
            }

            set
            {
                this._orighash = value;
                this.NotifyPropertyChanged("OrigHash");
            }
        }
        public String Hash
        {

            get
            {
                return _hash;
            }

            set
            {
                this._hash = value;
                this.NotifyPropertyChanged("Hash");
            }
        }

        private String _secret;
        public String Secret
        {

            get
            {
                return _secret;
            }

            set
            {
                this._secret = value;
                // Recomputing here keeps Hash in step with every edit of unencrypted text.
                this.UpdateHash();
                this.NotifyPropertyChanged("Secret");
            }
        }

        private bool _isEncryped = false;
        public bool IsEncryped
        {

            get
            {
                return _isEncryped;
            }

            set
            {
                this._isEncryped = value;
                this.NotifyPropertyChanged("IsEncryped");
                this.NotifyPropertyChanged("EncryptionStateText");
            }
        }


        public bool IsDefined
        {
            get
            {
                return !string.IsNullOrEmpty(_secret);
            }
        }

        public string EncryptionStateText
        {
            get
            {
                return IsEncryped ? "The notes are encryped" : "The notes are unencrypted";
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// With text "abc" this yields the preamble followed by "abc", the string that is both
        /// hashed and encrypted.
        /// </summary>
        public string SecretToEncode
        {
            get
            {
                return PREAMBLE + _secret;
            }
        }

        public bool IsEmpty
        {
            get
            {
                return string.IsNullOrEmpty(Secret);
            }
        }

        public BcSecret()
        {

        }

        public BcSecret(BcSecret rhs)
        {
            CopyFrom(rhs);
        }

        /// <summary>
        /// Copies fields directly and then raises one change notification, so UpdateHash is not
        /// run.
        /// </summary>
        public void CopyFrom(BcSecret rhs)
        {
            if (rhs != null)
            {
                _hash = rhs._hash;
                _secret = rhs._secret;
                _isEncryped = rhs._isEncryped;
                this.NotifyPropertyChanged();
            }
        }

        public object Clone()
        {
            return new BcSecret(this);
        }

        public void Clear()
        {
            _hash = null;
            _secret = null;
            _isEncryped = false;
            this.NotifyPropertyChanged();
        }

        /// <summary>
        /// Writes nothing when the text is empty; otherwise it writes a note element with the enc
        /// and hash attributes and the text, possibly Base64 ciphertext, as CDATA.
        /// </summary>
        public void SaveXML(XElement elparent)
        {
            if (!IsDefined)
                return;

            XElement myel = new XElement("note");
            myel.SetAttributeValue("enc", XMLUtil.convertBool(IsEncryped));
            myel.SetAttributeValue("hash", Hash);

            myel.Add(new XCData(Secret));
            elparent.Add(myel);
        }

        public void LoadXML(XElement el)
        {
            // Clearing first means a null element leaves an empty, unencrypted secret.
            Clear();
            if (el == null)
                return;
            _isEncryped = XMLUtil.getBoolAttribute(el, "enc", _isEncryped);
            _hash = XMLUtil.getMandatoryAttribute(el, "hash");
            // Keeps the hash stored in the file before UpdateHash replaces Hash with one computed
            // from the loaded plain text.
            _orighash = _hash;

            _secret = el.Value;
            UpdateHash();

        }
        #endregion

        #region Code

        /// <summary>
        /// Skipped while encrypted, so storing ciphertext never overwrites the plain-text hash;
        /// empty text gives "" and otherwise the result is SHA-256 over the BinaryFormatter bytes
        /// of the preamble-tagged string, in Base64 with line breaks.
        /// </summary>
        public void UpdateHash()
        {
            if (this._isEncryped)
                return;

            if (IsEmpty)
            {
                Hash = "";
                return;
            }

            BinaryFormatter bf = new BinaryFormatter();

            var ms = new System.IO.MemoryStream();
            
            bf.Serialize(ms, SecretToEncode);
            // Rewinding is needed because ComputeHash reads from the current position, which is at
            // the end after serialization.
            ms.Seek(0, System.IO.SeekOrigin.Begin);

            byte[] result;
            SHA256 shaM = new SHA256Managed();
            result = shaM.ComputeHash(ms);
   
            this.Hash = Convert.ToBase64String(result, Base64FormattingOptions.InsertLineBreaks);
        }
        #endregion

        #region Encryption

        private byte[] StringToByteArray(string value)
        {
            return Encoding.Unicode.GetBytes(value);
        }

        /// <summary>
        /// size is in bits and converted to bytes: a 256-bit key gives 32 bytes, so "abc" (6 UTF-16
        /// bytes) is followed by 26 bytes of 0xFE, and a password longer than 16 characters is cut
        /// to its first 32 bytes.
        /// </summary>
        private byte[] StringToByteArray(string value, int size)
        {
            size /= 8;

            byte[] ret = new byte[size];

            var arr = Encoding.Unicode.GetBytes(value);
            for (int i = 0; i < size; i++)
            {
                if (i < arr.Length )
                    ret[i] = arr[i];
                else
                    ret[i] = 0xFE;
            }

            return ret;
        }

        /// <summary>
        /// Does nothing if already encrypted; otherwise it replaces Secret with Base64 AES
        /// ciphertext of the preamble-tagged text, and any failure is rethrown as one generic
        /// exception.
        /// </summary>
        public void Encrypt( string password )
        {
            if (this._isEncryped)
                return;

            MemoryStream ms = null;
            CryptoStream cs = null;
            StreamWriter sw = null;

            AesManaged aes = null;

            try
            {
                //Key has to be padded with 0xFE

                aes = new AesManaged();
                aes.Key = StringToByteArray(password, aes.KeySize );
                // The preamble's 8 characters give 16 UTF-16 bytes, the AES block size needed for
                // the IV.
                aes.IV = StringToByteArray( PREAMBLE);

                ICryptoTransform ct = aes.CreateEncryptor(aes.Key, aes.IV);

                ms = new MemoryStream();
                cs = new CryptoStream(ms, ct, CryptoStreamMode.Write);
                sw = new StreamWriter(cs);

                sw.Write(this.SecretToEncode);

                // Closing the writer flushes the CryptoStream and writes the final padded block;
                // MemoryStream.ToArray still works after the stream is closed.
                if (sw != null)
                    sw.Close();

                if (cs != null)
                    cs.Close();

                if (ms != null)
                    ms.Close();

                byte[] arr = ms.ToArray();
                  
                // Setting the flag before Secret stops UpdateHash, so Hash and _orighash keep the
                // plain text's hash.
                IsEncryped = true;
                Secret = Convert.ToBase64String(arr, Base64FormattingOptions.InsertLineBreaks);
                _orighash = _hash;
            }
            catch 
            {
               throw new Exception("A error occured during the encryption");
            }

        }

        /// <summary>
        /// Does nothing unless encrypted; the key and IV are derived exactly as in Encrypt, so only
        /// the same password can recover the text.
        /// </summary>
        public void Decrypt(string password )
        {
            if (!this._isEncryped)
                return;

            MemoryStream ms = null;
            CryptoStream cs = null;
            StreamReader sr = null;

            AesManaged aes = null;
            try
            {
                //Key has to be padded with 0xFE

                aes = new AesManaged();
                aes.Key = StringToByteArray(password, aes.KeySize);
                aes.IV = StringToByteArray(PREAMBLE);

                ICryptoTransform ct = aes.CreateDecryptor(aes.Key, aes.IV);

                // FromBase64String skips the line breaks that Encrypt inserted.
                ms = new MemoryStream(Convert.FromBase64String(Secret));
                cs = new CryptoStream(ms, ct, CryptoStreamMode.Read);
                sr = new StreamReader(cs);

                string res = sr.ReadToEnd();

                if (sr != null)
                    sr.Close();

                if (cs != null)
                    cs.Close();

                if (ms != null)
                    ms.Close();

                // A wrong key usually fails on padding, but if it does not, the missing preamble
                // catches it; text that is only the preamble, or shorter, is also rejected.
                if (string.IsNullOrEmpty(res) || res.Length <= PREAMBLE.Length || string.Compare(res, 0, PREAMBLE, 0, PREAMBLE.Length) != 0)
                    throw new Exception("Invalid password");
                // Clearing the flag before assigning Secret lets UpdateHash recompute Hash from
                // the decrypted text.
                IsEncryped = false;
                Secret = res.Substring(PREAMBLE.Length);
            }
            catch
            {
                // Bad Base64, padding errors and the preamble check all end in this single
                // message.
                throw new Exception("Decryption failed. Try another password.");
            }
        }
        #endregion

    }

    /// <summary>
    /// Wraps one BcSecret for XML storage and cloning, and keeps per-army passwords that every
    /// instance in the process shares.
    /// </summary>
    public class BcSecrets : BcNotifyable, ICloneable
    {
        private static string passwordA;
        private static string passwordB;

 
        /// <summary>
        /// Resets both cached passwords, so the next encrypt or decrypt for either army prompts
        /// again.
        /// </summary>
        public static void ClearGamePasswords()
        {
            passwordA = null;
            passwordB = null;
        }
        public static string PasswordA
        {
            get
            {
                return passwordA;
            }
            set
            {
                passwordA = value;
            }
        }
        public static string PasswordB
        {
            get
            {
                return passwordB;
            }
            set
            {
                passwordB = value;
            }
        }
        /// <summary>
        /// Army id 0 maps to slot A and every other id to slot B, matching SecretsDlg.GetPassword.
        /// </summary>
        public static void ClearPassword(int armyID)
        {
            if (armyID == 0)
                PasswordA = null;
            else
                PasswordB = null;

        }
        public static void SavePassword(int armyID, string pw)
        {
            if (armyID == 0)
                PasswordA = pw;
            else
                PasswordB = pw;
        }


        /// <summary>
        /// Created once per instance; CopyFrom and Clear change it in place rather than replacing
        /// it.
        /// </summary>
        private BcSecret _mainSecret = new BcSecret();
        public BcSecret MainSecret
        {

            get
            {
                return _mainSecret;
            }

            set
            {
                _mainSecret = value;
                NotifyPropertyChanged("MainSecret");
            }
        }

        public bool IsDefined
        {
            get
            {
                return MainSecret.IsDefined;
            }

        }

        /// <summary>
        /// True only for non-empty text that is not encrypted.
        /// </summary>
        public bool IsReadable
        {
            get
            {
                return (MainSecret.IsDefined && !MainSecret.IsEncryped);
            }

        }

        #region Methods

        public BcSecrets()
        {

        }

        public BcSecrets(BcSecrets rhs)
        {
            CopyFrom(rhs);
        }

        public void CopyFrom(BcSecrets rhs)
        {
            if (rhs != null)
            {
                // Each instance keeps its own BcSecret, so a clone made through this copy never
                // shares it with the original.
                _mainSecret.CopyFrom(rhs._mainSecret);
                this.NotifyPropertyChanged();
            }
        }

        public object Clone()
        {
            return new BcSecrets(this);
        }

        public void Clear()
        {
            _mainSecret.Clear();
        }

        public string Summary
        {
            get
            {
                return _mainSecret.Secret;
            }
            set
            {

            }
        }

        public override string ToString()
        {
            return _mainSecret.Secret;
        }

        /// <summary>
        /// Writes a notes wrapper holding one note, or nothing when the text is empty.
        /// </summary>
        public void SaveXML(XElement elparent)
        {
            if (!IsDefined)
                return;

            XElement myel = new XElement("notes");
            MainSecret.SaveXML(myel);
            elparent.Add(myel);
        }

        public void LoadXML(XElement el)
        {
            Clear();
            if (el == null)
                return;


            // Looks for the notes child of the given element, the one SaveXML adds to its parent.
            XElement elThis = el.Element("notes");
            if (elThis != null)
            {
                var noteElements = elThis.Elements("note");
                // Every note is loaded into the same MainSecret and LoadXML clears it each time,
                // so with several notes the last one wins.
                foreach (XElement subel in noteElements)
                    MainSecret.LoadXML(subel);

            }

        }
        #endregion

    }
}
