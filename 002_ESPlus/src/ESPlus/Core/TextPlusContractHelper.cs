/*
 * Builds and reads XML text messages. TextMessageHeader carries the routing fields.
 * TextPlusContractHelper writes them as attributes of a header element under a root element, with
 * the body object as a separate child element filled by XmlHelper. Element and attribute names
 * come from encoded strings decoded at run time, so FormatText, ParseMessageHeader and ParseBody
 * must use the same names for a message to round-trip. IsRightFormatMessage checks only the start
 * and end tokens.
 */
using System;
using ESFramework.Engine.ContractStyle.Text;
using ESFramework.Core;
using System.Xml;
using ESBasic.Helpers;

namespace ESPlus.Core
{
    /// <summary>
    /// Clone uses MemberwiseClone, a shallow copy, which is enough here because all fields are
    /// strings or ints.
    /// </summary>
    [Serializable]
    public class TextMessageHeader : IMessageHeader, ICloneable
    {
        public TextMessageHeader()
        {

        }

        /// <summary>
        /// The message ID is written to the field directly; the other values go through their
        /// property setters.
        /// </summary>
        public TextMessageHeader(string _userID, int _messageType, string _destID, int _messageID)
        {
            this.MessageType = _messageType;
            this.UserID = _userID;
            this.messageID = _messageID;
            this.DestUserID = _destID;
        }

        #region IMessageHeader 成员

        private string userID;
        public string UserID
        {
            get
            {
                return userID;
            }
            set
            {
                userID = value;
            }
        }

        /// <summary>
        /// DestUserID defaults to an empty string, while userID starts as null.
        /// </summary>
        private string destUserID = "";
        public string DestUserID
        {
            get
            {
                return destUserID;
            }
            set
            {
                destUserID = value;
            }
        }

        private int messageType;
        public int MessageType
        {
            get
            {
                return messageType;
            }
            set
            {
                messageType = value;
            }
        }

        private int messageID = 0;
        public int MessageID
        {
            get
            {
                return messageID;
            }
            set
            {
                messageID = value;
            }
        }

        /// <summary>
        /// This is not stored per header: every header returns the shared DefaultStringEncoder
        /// instance, and Clone has no effect on it.
        /// </summary>
        public IStringEncoder StringEncoder
        {
            get
            {
                return DefaultStringEncoder.Instance;
            }
        }

        #endregion

        #region ICloneable 成员

        public object Clone()
        {
            return this.MemberwiseClone();
        }

        #endregion
    }

    public class TextPlusContractHelper : BasePlusContractHelper, ITextContractHelper
    {
        #region ITextContractHelper Members

        /// <summary>
        /// The token is decoded once per helper instance; IsRightFormatMessage compares message
        /// text against it.
        /// </summary>
        private string startToken = EncodedStringLookup.DecodeBase64Unicode("PABNAGUAcwBzAGEAZwBlAD4A");
        public string StartToken
        {
            get { return startToken; }
        }

        private string endToken = EncodedStringLookup.DecodeBase64Unicode("PAAvAE0AZQBzAHMAYQBnAGUAPgA=");
        public string EndToken
        {
            get { return endToken; }
        }

        /// <summary>
        /// This method is virtual. Any failure returns null instead of throwing, including
        /// malformed XML, a missing header element, or a Type or MessageID attribute that int.Parse
        /// rejects.
        /// </summary>
        public virtual IMessageHeader ParseMessageHeader(string msg)
        {
            try
            {
                XmlDocument document = new XmlDocument();
                // With no resolver set, the parser does not fetch external DTDs or entities named
                // in the incoming text.
                document.XmlResolver = null;
                document.LoadXml(msg);
                // The first child is taken as the root; FormatText emits the root's OuterXml with
                // no declaration in front of it, so the root comes first.
                XmlNode docNode = document.ChildNodes[0];
                XmlNode header_Node = XmlHelper.GetChildNode(docNode, EncodedStringLookup.DecodeBase64Unicode("SABlAGEAZABlAHIA"));
                TextMessageHeader result = new TextMessageHeader();
                result.UserID = XmlHelper.GetPropertyValue(header_Node, EncodedStringLookup.DecodeBase64Unicode("VQBzAGUAcgBJAEQA"));
                result.MessageType = int.Parse(XmlHelper.GetPropertyValue(header_Node, EncodedStringLookup.DecodeBase64Unicode("VAB5AHAAZQA=")));
                result.MessageID = int.Parse(XmlHelper.GetPropertyValue(header_Node, EncodedStringLookup.DecodeBase64Unicode("TQBlAHMAcwBhAGcAZQBJAEQA")));
                result.DestUserID = XmlHelper.GetPropertyValue(header_Node, EncodedStringLookup.DecodeBase64Unicode("RABlAHMAdABVAHMAZQByAEkARAA="));
                return result;
            }
            catch
            {
                return null;
            }
        }

        public bool IsRightFormatMessage(string msg)
        {
            // Both tokens must be present; a null msg throws, because StartsWith is called on it.
            return msg.StartsWith(this.startToken) && msg.EndsWith(this.endToken);
        }

        #endregion

        #region BasePlusContractHelper Members

        public override ContractFormatStyle ContractFormatStyle
        {
            get 
            {
                return ContractFormatStyle.Xml;
            }
        }

        public override IMessage CreateMessage<TBody>(string userID, int messageType, TBody body, string destID, int messageID)
        {
            TextMessageHeader header = new TextMessageHeader(userID, messageType, destID, messageID);
            // The header object is reused both as the message header and as the source of the XML
            // header attributes.
            return new TextMessage(header, FormatText(header,body), null);
        }

        
        /// <summary>
        /// Starts from a fixed root document decoded from a string, then appends a header element
        /// with four attributes. A body element is added only when body is non-null, and the root's
        /// OuterXml is returned.
        /// </summary>
        private string FormatText(IMessageHeader header, object body)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(EncodedStringLookup.DecodeBase64Unicode("PABNAGUAcwBzAGEAZwBlAD4APAAvAE0AZQBzAHMAYQBnAGUAPgA="));
            XmlNode rootNode = document.ChildNodes[0];
            #region Header
            XmlNode headerNode = document.CreateElement(EncodedStringLookup.DecodeBase64Unicode("SABlAGEAZABlAHIA"));
            XmlHelper.SetPropertyValue(headerNode, EncodedStringLookup.DecodeBase64Unicode("VQBzAGUAcgBJAEQA"), header.UserID, XmlPropertyPosition.Attribute);
            XmlHelper.SetPropertyValue(headerNode, EncodedStringLookup.DecodeBase64Unicode("VAB5AHAAZQA="), header.MessageType.ToString(), XmlPropertyPosition.Attribute);
            XmlHelper.SetPropertyValue(headerNode, EncodedStringLookup.DecodeBase64Unicode("TQBlAHMAcwBhAGcAZQBJAEQA"), header.MessageID.ToString(), XmlPropertyPosition.Attribute);
            XmlHelper.SetPropertyValue(headerNode, EncodedStringLookup.DecodeBase64Unicode("RABlAHMAdABVAHMAZQByAEkARAA="), header.DestUserID, XmlPropertyPosition.Attribute);
            rootNode.AppendChild(headerNode);
            #endregion

            #region Body
            // Omitting the element for a null body is what makes ParseBody return default(TBody)
            // on the other side.
            if (body != null)
            {
                XmlNode bodyNode = document.CreateElement(EncodedStringLookup.DecodeBase64Unicode("QgBvAGQAeQA="));
                XmlHelper.FillObjectNode(bodyNode, body);
                rootNode.AppendChild(bodyNode);
            }
            #endregion

            return rootNode.OuterXml;

        }
      
        /// <summary>
        /// Unlike ParseMessageHeader, parse errors propagate here. If no body element exists, the
        /// result is default(TBody). Otherwise TBody needs a public parameterless constructor for
        /// Activator, and XmlHelper.ConfigObject fills the new instance from the element.
        /// </summary>
        public override TBody ParseBody<TBody>(IMessage msg)
        {
            string xml = ((TextMessage)msg).Content;
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            document.LoadXml(xml);
            XmlNode docNode = document.ChildNodes[0];
            XmlNode bodyNode = XmlHelper.GetChildNode(docNode, EncodedStringLookup.DecodeBase64Unicode("QgBvAGQAeQA="));

            if (bodyNode == null)
            {
                return default(TBody);
            }
            TBody body = (TBody)(System.Activator.CreateInstance(typeof(TBody)));
            XmlHelper.ConfigObject(bodyNode, body);
            return body;
        }

        #endregion
    }
}
