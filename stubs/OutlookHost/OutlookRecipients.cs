// Stand-in for the Outlook host: the recipients of an item and their address entries held in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;

namespace OutlookHost
{
    /// <summary>
    /// The recipients of an item, by 1-based index.
    /// </summary>
    public class OutlookRecipients : Recipients
    {
        public OutlookRecipients()
        {
            List = new List<OutlookRecipient>();
        }

        public List<OutlookRecipient> List { get; private set; }

        public int Count { get { return List.Count; } }

        public Recipient this[object Index] { get { return List[Convert.ToInt32(Index) - 1]; } }

        /// <summary>
        /// Adds a To recipient by name or address, as Outlook does.
        /// </summary>
        public Recipient Add(string Name)
        {
            return Add(Name, Name, OlMailRecipientType.olTo);
        }

        /// <summary>
        /// Adds a recipient with display name, SMTP address and kind (To, CC, BCC).
        /// </summary>
        public OutlookRecipient Add(string name, string smtpAddress, OlMailRecipientType type)
        {
            var recipient = new OutlookRecipient(name, smtpAddress, type);
            List.Add(recipient);
            return recipient;
        }

        /// <summary>
        /// The display names of one kind of recipient, joined as Outlook shows them ("a; b").
        /// </summary>
        public string Names(OlMailRecipientType type)
        {
            var names = List.Where(r => r.Type == (int)type).Select(r => r.Name).ToArray();
            return names.Length == 0 ? string.Empty : string.Join("; ", names);
        }
    }

    /// <summary>
    /// One recipient: name, kind and an SMTP address entry.
    /// </summary>
    public class OutlookRecipient : Recipient
    {
        public OutlookRecipient(string name, string smtpAddress, OlMailRecipientType type)
        {
            Name = name;
            Type = (int)type;
            Entry = new OutlookAddressEntry(name, smtpAddress);
            Properties = new OutlookPropertyAccessor();
        }

        public string Name { get; private set; }

        public OutlookAddressEntry Entry { get; private set; }

        public OutlookPropertyAccessor Properties { get; private set; }

        public AddressEntry AddressEntry { get { return Entry; } }

        public PropertyAccessor PropertyAccessor { get { return Properties; } }

        public bool Resolved { get; private set; }

        public int Type { get; set; }

        public bool Resolve()
        {
            Resolved = !string.IsNullOrWhiteSpace(Entry.Address);
            return Resolved;
        }
    }

    /// <summary>
    /// An address entry; SMTP by default, or an Exchange user ("EX") whose SMTP address is read through the Exchange user.
    /// </summary>
    public class OutlookAddressEntry : AddressEntry
    {
        public OutlookAddressEntry(string name, string smtpAddress)
        {
            Name = name;
            Address = smtpAddress;
            Type = "SMTP";
            AddressEntryUserType = OlAddressEntryUserType.olSmtpAddressEntry;
            Properties = new OutlookPropertyAccessor();
        }

        public string Name { get; private set; }

        public OutlookPropertyAccessor Properties { get; private set; }

        public string Address { get; set; }

        public string Type { get; set; }

        public OlAddressEntryUserType AddressEntryUserType { get; set; }

        /// <summary>
        /// Gets or sets the Exchange user behind an "EX" entry.
        /// </summary>
        public OutlookExchangeUser ExchangeUser { get; set; }

        public PropertyAccessor PropertyAccessor { get { return Properties; } }

        public string GetFreeBusy(DateTime Start, int MinPerChar, object CompleteFormat)
        {
            return string.Empty;
        }

        public ContactItem GetContact()
        {
            return null;
        }

        public ExchangeUser GetExchangeUser()
        {
            return ExchangeUser;
        }
    }

    /// <summary>
    /// An Exchange user with its primary SMTP address.
    /// </summary>
    public class OutlookExchangeUser : ExchangeUser
    {
        public OutlookExchangeUser(string primarySmtpAddress)
        {
            PrimarySmtpAddress = primarySmtpAddress;
        }

        public string PrimarySmtpAddress { get; private set; }
    }

    /// <summary>
    /// MAPI properties by schema name.
    /// </summary>
    public class OutlookPropertyAccessor : PropertyAccessor
    {
        public OutlookPropertyAccessor()
        {
            Values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        }

        public Dictionary<string, object> Values { get; private set; }

        public object GetProperty(string SchemaName)
        {
            object value;
            if (Values.TryGetValue(SchemaName, out value))
            {
                return value;
            }

            throw new COMExceptionStandIn("The property " + SchemaName + " is unknown or cannot be found.");
        }
    }
}
