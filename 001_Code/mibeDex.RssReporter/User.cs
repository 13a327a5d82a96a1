/*
 * Represents a login to the reporter: a GUID id, a user name, a full name and a SHA-256 hash of
 * the password, never the password itself. A User is either created new, with no Node, or read
 * from an existing element. WriteTo creates that element under the document root on its first call
 * and afterwards only refreshes its attributes. The same element also holds the user's SqlServer
 * children, which UserProfile.SaveUser writes.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace mibeDex.RssReporter
    {
    public class User
        {
        #region Xml-Node-Attributes
        internal const String NodeUser = "User";
        internal const String AttrId = "id";
        private const String AttrName = "name";
        private const String AttrFullName = "fullName";
        private const String AttrPassword = "password";
        #endregion

        #region Fields
        private String passwordHash;
        #endregion

        #region Properties
        public String UserId { get; private set; }
        public String UserName { get; private set; }
        public String FullName { get; private set; }

        public String Password
            {
            // Write-only: the plain text is hashed at once and not kept.
            set { passwordHash = Hash(value); }
            }

        //The user's element in Users.xml, which also holds the user's SQL Servers
        internal XmlElement Node { get; private set; }
        #endregion

        #region Methods
        internal User(String userName, String fullName)
            {
            UserId = Guid.NewGuid().ToString();
            UserName = userName;
            FullName = fullName;
            }

        internal User(XmlElement node)
            {
            Node = node;
            UserId = node.GetAttribute(AttrId);
            UserName = node.GetAttribute(AttrName);
            FullName = node.GetAttribute(AttrFullName);
            passwordHash = node.GetAttribute(AttrPassword);
            }

        public Boolean PasswordValid(String password)
            {
            // The comparison is case-sensitive, so a stored hash must be in the uppercase hex form
            // that Hash produces.
            return Hash(password) == passwordHash;
            }

        internal void WriteTo(XmlDocument doc)
            {
            if (Node == null)
                Node = (XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement(NodeUser));
            Node.SetAttribute(AttrId, UserId);
            Node.SetAttribute(AttrName, UserName);
            Node.SetAttribute(AttrFullName, FullName);
            Node.SetAttribute(AttrPassword, passwordHash);
            }

        private static String Hash(String password)
            {
            using (SHA256 sha = SHA256.Create())
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(password ?? ""))).Replace("-", "");
            }
        #endregion
        }
    }
