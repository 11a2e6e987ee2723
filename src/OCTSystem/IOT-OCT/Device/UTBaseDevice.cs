/*
 * Base of a device that a host configures through an element it hands over: Element stores either
 * an XmlElement or an XElement. Each subclass supplies a setup form and can load and update its
 * specific attributes from both kinds of element. Initiate defaults to success, GetParameter to no
 * value for any name, and SetParameter to no change, so a subclass that doesn't override them
 * reports every parameter name as unknown.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using UT.CommonUtility;

namespace DRAVALIN.Device
{
    public abstract class UTBaseDevice : IDisposable
    {
        // The device's element in the host's configuration: an XmlElement or an XElement
        protected object m_Element;

        public virtual object Element
        {
            set { m_Element = value; }
        }

        public virtual bool Initiate()
        {
            return true;
        }

        public virtual bool GetParameter(string aParameter, ref object aValue)
        {
            return false;
        }

        public virtual bool SetParameter(string aParameter, object aValue)
        {
            return false;
        }

        public abstract iSetupForm GetSetupForm();

        #region Save & Load
        protected abstract bool LoadSpecificAttribute(XmlElement pXmlElement);
        protected abstract bool UpdateSpecificAttribute(XmlElement pXmlElement);
        protected abstract bool LoadSpecificAttribute(XElement pXElement);
        protected abstract bool UpdateSpecificAttribute(XElement pXElement);
        #endregion

        public virtual void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }
}
