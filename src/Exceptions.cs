using System;
using System.Reflection;

namespace Xtract
{
    /// <summary>
    /// Message is overridden to return err_msg, so subclasses can set the text inside their own
    /// constructors after the base constructor has run.
    /// </summary>
    internal class BasicException : ApplicationException
    {
        public string err_msg;

        /// <summary>
        /// Getting Message.
        /// </summary>
        public override string Message
        {
            get
            {
                return err_msg;
            }
        }

        /// <summary>
        /// using err_msg = self.PROMPT as default
        /// </summary>
        public BasicException()
        {
            // Looks up a public static PROMPT field on the runtime type or a base class by reflection.
            // GetValue(null) works because the field is static. If no such field is found, err_msg
            // stays null and Message returns null.
            BindingFlags flags = BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy;
            if (this.GetType().GetField("PROMPT", flags) != null)
            {
                err_msg = this.GetType().GetField("PROMPT", flags).GetValue(null).ToString();
            }
        }

        /// <summary>
        /// Setting message.
        /// </summary>
        /// <param name="message"></param>
        public BasicException(string message)
            : base(message)
        {
            err_msg = message;
        }
    }

    internal class LicenseExpiredException : BasicException
    {
        /// <summary>
        /// Read by reflection in BasicException, so renaming this field loses the default message.
        /// </summary>
        public static string PROMPT = ConstantParams.LICENSEEXPRIREDERROR;
        /// <summary>
        /// Setting PROMPT as default message.
        /// </summary>
        public LicenseExpiredException()
        {
        }
    }

    internal class InvalidConfigurationException : BasicException
    {
        public static string PROMPT = ConstantParams.INVALIDCONFFORMATERROR;
        public enum ETYPE
        {
            FORMAT,
            KEY,
            EXT,
            ACT,
            ISOTOPE,
            CENT,
            MONOFLAG,
            CHARGE
        }

        /// <summary>
        /// Setting PROMPT as default .
        /// </summary>
        public InvalidConfigurationException()
        {
        }

        /// <summary>
        /// Using specific message by error type.
        /// </summary>
        /// <param name="t"></param>
        /// <param name="lineno"></param>
        /// <param name="args"></param>
        public InvalidConfigurationException(ETYPE t, int lineno, params string[] args)
        {
            // MONOFLAG has no case of its own and falls to the generic format message.
            switch (t)
            {
                case ETYPE.FORMAT:
                    err_msg = ConstantParams.INVALIDCONFFORMATERROR;
                    break;
                case ETYPE.KEY:
                    // KEY needs the key in args[0]. Passing an empty args array throws
                    // IndexOutOfRangeException.
                    err_msg = string.Format(ConstantParams.INVALIDCONFKEYERROR,
                        lineno, args[0]);
                    break;
                case ETYPE.EXT:
                    err_msg = string.Format(ConstantParams.INVALIDCONFEXTERROR,
                        lineno);
                    break;
                case ETYPE.ACT:
                    err_msg = string.Format(ConstantParams.INVALIDCONFACTERROR,
                        lineno);
                    break;
                case ETYPE.ISOTOPE:
                    err_msg = string.Format(ConstantParams.INVALIDCONFISOTOPEERROR,
                        lineno);
                    break;
                case ETYPE.CENT:
                    err_msg = string.Format(ConstantParams.INVALIDCONFCENTERROR,
                        lineno);
                    break;
                case ETYPE.CHARGE:
                    err_msg = string.Format(ConstantParams.INVALIDCONFCHARGEERROR,
                        lineno);
                    break;
                default:
                    err_msg = ConstantParams.INVALIDCONFFORMATERROR;
                    break;
            }
        }
    }

    internal class InvalidXmlFileException : BasicException
    {
        public static string PROMPT = ConstantParams.INVALIDXMLFILEERROR;
        public string xmlFilePath = "";

        /// <summary>
        /// Setting Prompt as default message.
        /// </summary>
        public InvalidXmlFileException()
        {
        }

        /// <summary>
        /// Setting specific message and XmlFilePath.
        /// </summary>
        /// <param name="xmlFilePath"></param>
        /// <param name="reason"></param>
        public InvalidXmlFileException(string xmlFilePath, string reason = "")
            : base(string.Format(ConstantParams.INVALIDXMLFILEERROR, xmlFilePath) + reason)
        {
            this.xmlFilePath = xmlFilePath;
        }
    }

    internal class XmlElementNotFoundException : InvalidXmlFileException
    {
        public string elementName = "";

        /// <summary>
        /// Setting specific message as base class.
        /// </summary>
        public XmlElementNotFoundException()
        {
        }

        /// <summary>
        /// Setting base class para and elementName.
        /// </summary>
        /// <param name="elementName"></param>
        /// <param name="xmlFilePath"></param>
        public XmlElementNotFoundException(string elementName, string xmlFilePath)
            : base(xmlFilePath, string.Format(ConstantParams.XMLELEMENTNOTFOUNDERROR, elementName))
        {
            this.elementName = elementName;
        }
    }

    internal class InvalidXmlElementException : InvalidXmlFileException
    {
        public string elementName = "";
        public string invalidReason = "";
        public InvalidXmlElementException()
        {
        }

        public InvalidXmlElementException(string elementName, string invalidReason, string xmlFilePath)
            : base(xmlFilePath, string.Format(ConstantParams.INVALIDXMLELEMENTERROR, elementName, invalidReason))
        {
            this.elementName = elementName;
            this.invalidReason = invalidReason;
        }
    }

    internal class ScanParseException : BasicException
    {
        public int scanNo = -1;
        public Exception subException;

        /// <summary>
        /// Setting specific message as base class.
        /// </summary>
        public ScanParseException()
        {
        }

        /// <summary>
        /// Setting base class para .
        /// </summary>
        /// <param name="scanNo"></param>
        /// <param name="subException"></param>
        public ScanParseException(int scanNo, Exception subException)
            : base(string.Format(ConstantParams.SCANPARSEERROR, scanNo, subException.GetType(), subException.Message))
        {
            this.scanNo = scanNo;
            this.subException = subException;
        }
    }

    internal class ScanWriteException : BasicException
    {
        public int scanNo = -1;
        public Exception subException;

        /// <summary>
        /// Setting specific message as base class.
        /// </summary>
        public ScanWriteException()
        {
        }

        /// <summary>
        /// Setting base class para .
        /// </summary>
        /// <param name="scanNo"></param>
        /// <param name="subException"></param>
        public ScanWriteException(int scanNo, Exception subException)
            : base(string.Format(ConstantParams.SCANWRITEERROR, scanNo, subException.GetType(), subException.Message))
        {
            this.scanNo = scanNo;
            this.subException = subException;
        }
    }
}
