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
        private int _parent_handler;
        private object _parent_cnt;
        /// <summary>
        /// The base constructor runs before these fields are set, so anything it does while loading
        /// sees ParentHandler as 0 and ParentControl as null.
        /// </summary>
        public ZALSADEXProject(XmlDocument doc, Level threshold, int indentLevel, IntPtr handler, object parent_cnt) : base(doc, threshold, indentLevel) {
            // IntPtr.ToInt32 throws OverflowException in a 64-bit process when the handle does not
            // fit in 32 bits, so construction fails rather than storing a truncated handle.
            _parent_handler = handler.ToInt32();
            _parent_cnt = parent_cnt;
        }
        public ZALSADEXProject(XmlDocument doc, Level threshold, int indentLevel, XmlNode configurationNode, IntPtr handler, object parent_cnt) : base(doc, threshold, indentLevel, configurationNode) {
            _parent_handler = handler.ToInt32();
            _parent_cnt = parent_cnt;
        }
        public ZALSADEXProject(string uriOrFilePath, Level threshold, int indentLevel, IntPtr handler, object parent_cnt) : base(uriOrFilePath, threshold, indentLevel) {
            _parent_handler = handler.ToInt32();
            _parent_cnt = parent_cnt;
        }
        public ZALSADEXProject(string uriOrFilePath, Level threshold, int indentLevel, System.Xml.XmlNode configurationNode, IntPtr handler, object parent_cnt) : base(uriOrFilePath, threshold, indentLevel, configurationNode) {
            _parent_handler = handler.ToInt32();
            _parent_cnt = parent_cnt;
        }
        public int ParentHandler {
            get {
                return _parent_handler;
            }
        }
        /// <summary>
        /// Returns whatever the caller passed, including null; no type is enforced.
        /// </summary>
        public Object ParentControl {
            get {
                return _parent_cnt;
            }
        }
    }
}
