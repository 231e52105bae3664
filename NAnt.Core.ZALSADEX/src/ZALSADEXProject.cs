/*
 * Extends the NAnt Project with two values the host supplies at construction: a parent handle,
 * kept as an int, and a parent control object. Each of the four constructors passes its build
 * source, threshold, indent level and optional configuration node to the matching base
 * constructor, then stores both values. The read-only properties return them unchanged afterwards.
 */
using System;
using System.Security.Permissions;
using System.Xml;
using NAnt.Core.Configuration;
using NAnt.Core.Logging;
using NAnt.Core.Util;
using NAnt.Core;
using log4net;

namespace NAnt.Core {
    [Serializable()]
    public class ZALSADEXProject : Project {
        private int _parentHandler;
        private object _parentControl;
        public ZALSADEXProject(XmlDocument doc, Level threshold, int indentLevel, IntPtr handler, object parentControl) : base(doc, threshold, indentLevel) {
            // IntPtr.ToInt32 throws OverflowException when the handle value does not fit in 32
            // bits, so construction fails after the base constructor has already run.
            _parentHandler = handler.ToInt32();
            _parentControl = parentControl;
        }
        public ZALSADEXProject(XmlDocument doc, Level threshold, int indentLevel, XmlNode configurationNode, IntPtr handler, object parentControl) : base(doc, threshold, indentLevel, configurationNode) {
            _parentHandler = handler.ToInt32();
            _parentControl = parentControl;
        }
        public ZALSADEXProject(string uriOrFilePath, Level threshold, int indentLevel, IntPtr handler, object parentControl) : base(uriOrFilePath, threshold, indentLevel) {
            _parentHandler = handler.ToInt32();
            _parentControl = parentControl;
        }
        public ZALSADEXProject(string uriOrFilePath, Level threshold, int indentLevel, System.Xml.XmlNode configurationNode, IntPtr handler, object parentControl) : base(uriOrFilePath, threshold, indentLevel, configurationNode) {
            _parentHandler = handler.ToInt32();
            _parentControl = parentControl;
        }
        public int ParentHandler {
            get {
                return _parentHandler;
            }
        }
        public Object ParentControl {
            get {
                return _parentControl;
            }
        }
    }
}
