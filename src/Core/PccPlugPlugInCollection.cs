/*
 * Groups several template plug-ins behind the plug-in interface so the caller makes one call per
 * lifecycle stage. Each setup, teardown and print call is forwarded to every plug-in, in the order
 * they were added.
 */
using System.Collections;

namespace GalvoZa.PccPlus.Core {
    public class PccPlugPlugInCollection : PccTemplatePlugIn {
        /// <summary>
        /// Holds the plug-ins in insertion order, and that order is the order of every forwarded
        /// call.
        /// </summary>
        private ArrayList m_plugins = new ArrayList();

        public PccPlugPlugInCollection() : base() { }

        /// <summary>
        /// Duplicates are not filtered, so a plug-in added twice gets each call twice.
        /// </summary>
        public void AddPlugIn(PccTemplatePlugIn aPlugIn) {
            m_plugins.Add(aPlugIn);
        }

        public void FormSetup(PccPlusTemplate aTemplate) {
            foreach(PccTemplatePlugIn plugIn in m_plugins) {
                plugIn.FormSetup(aTemplate);
            }
        }

        public void FormTearDown() {
            foreach(PccTemplatePlugIn plugIn in m_plugins) {
                plugIn.FormTearDown();
            }
        }

        public void MergeSetup(PccPlusMailMerge aMerge) {
			foreach(PccTemplatePlugIn plugIn in m_plugins) {
				plugIn.MergeSetup(aMerge);
			}
        }

        public void MergeTearDown(PccPlusMailMerge aMerge) {
			foreach(PccTemplatePlugIn plugIn in m_plugins) {
				plugIn.MergeTearDown(aMerge);
			}
        }

        public void PrintSetup() {
			foreach(PccTemplatePlugIn plugIn in m_plugins) {
				plugIn.PrintSetup();
			}
        }

        public void PrintTearDown() {
			foreach(PccTemplatePlugIn plugIn in m_plugins) {
				plugIn.PrintTearDown();
			}
        }

        /// <summary>
        /// Stops at the first plug-in that asks for printing, so the plug-ins after it are not
        /// asked.
        /// </summary>
        public bool RequiresPrint() {
			foreach(PccTemplatePlugIn plugIn in m_plugins) {
				if (plugIn.RequiresPrint()) {
					return true;
				}
			}
            // With no plug-in at all, the form prints as the default processor's does.
            return m_plugins.Count == 0;
        }

        public bool RequiresMerge() {
            // Always false, whatever the added plug-ins return from their own RequiresMerge.
            return false;
        }
    }
}
