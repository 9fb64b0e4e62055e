/*
 * Describes one string property exposed by a user library: a name, a type, an optional value
 * description, and a library id that can be reassigned later. Equality is by value: two instances
 * are equal when name, library id and property type all match, and the hash code mixes the same
 * three values, so reassigning LibraryId changes both. A signature-error flag can be raised but
 * never cleared, and a shared NullInfo instance stands for an empty entry.
 */
using System;
using System.Reflection;

namespace Keysight.N5467X.StringLibraryUtilities
{
    [Serializable]
    [Obfuscation(ApplyToMembers=true, Exclude=true)]
    public class UdaPropertyInfo
    {
        private readonly string mPropertyName;
        private readonly string mValueDescription = string.Empty;
        private readonly Type mPropertyType;
        private bool mSignatureError;

        /// <summary>
        /// The value description keeps its initial empty string here.
        /// </summary>
        public UdaPropertyInfo(string libraryId, string propertyName, Type propertyType)
        {
            LibraryId = libraryId;
            mPropertyName = propertyName;
            mPropertyType = propertyType;
        }

        public UdaPropertyInfo(string libraryId, string propertyName, Type propertyType, string valueDescription)
        {
            LibraryId = libraryId;
            mPropertyName = propertyName;
            mPropertyType = propertyType;
            mValueDescription = valueDescription;
        }

        /// <summary>
        /// Used only to build NullInfo, whose name and property type stay null.
        /// </summary>
        private UdaPropertyInfo()
        {
            LibraryId = string.Empty;
        }

        /// <summary>
        /// This value can change on-the-fly based on what
        /// is requested in the UDA library.
        /// </summary>
        public string LibraryId { get; set; }

        public string PropertyName { get { return mPropertyName; } }

        /// <summary>
        /// This is the name that includes the (potentially changing) library Id.
        /// </summary>
        public string FullName
        {
            get
            {
                // A null or empty id gives the bare name; otherwise, for example, id "lib" and
                // name "Temp" give "lib:Temp".
                if (string.IsNullOrEmpty(LibraryId))
                {
                    return PropertyName;
                }
                else
                {
                    return LibraryId + ":" + PropertyName;
                }
            }
        }

        public string ValueDescription { get { return mValueDescription; } }
        
        /// <summary>
        /// Properties take no arguments, so the signature is just the full name, with no
        /// parentheses.
        /// </summary>
        public string Signature
        {
            get
            {
                return FullName;
            }
        }

        public bool SignatureError { get { return mSignatureError; } }

        public Type PropertyType { get { return mPropertyType; } }

        #region methods
        /// <summary>
        /// Nothing resets the flag, so once set it stays true for this instance.
        /// </summary>
        public void SetSignatureError()
        {
            mSignatureError = true;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The check is on the exact type, so an instance of a derived class never equals this
            // one.
            if (obj.GetType() != typeof(UdaPropertyInfo)) return false;
            return Equals((UdaPropertyInfo) obj);
        }

        public override string ToString()
        {
            return FullName;
        }

        public override int GetHashCode()
        {
            // Null parts count as 0, and unchecked lets the multiply-by-397 and XOR chain wrap on
            // overflow rather than throw.
            unchecked
            {
                var hashCode = (mPropertyName != null ? mPropertyName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (LibraryId != null ? LibraryId.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (PropertyType != null ? PropertyType.GetHashCode() : 0);
                return hashCode;
            }
        }

        public bool Equals(UdaPropertyInfo other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // LibraryId is compared too, so a stored key only matches a query made under the same
            // library id.
            return Equals(other.mPropertyName, mPropertyName) && Equals(other.LibraryId, LibraryId) && PropertyType.Equals(other.PropertyType);
        }

        public static readonly UdaPropertyInfo NullInfo = new UdaPropertyInfo();
        #endregion
    }
}
