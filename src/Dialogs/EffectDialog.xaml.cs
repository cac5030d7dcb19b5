/*
 * Dialog window that wraps an effect control: Nodes reads and writes straight through to that
 * control and Commit forwards to it, so the window keeps no state of its own.
 */
namespace LaunchPad.Core.Dialogs {
    using System.Collections.Generic;
    using Microsoft.Win32;
    using LaunchPad.Core;
    using LaunchPad.Core.Controls;
    using System.Windows;

    public partial class EffectDialog : Window {
        #region Constructor
        public EffectDialog() {
            // Must run first, because it creates effectControl, which Nodes and Commit use.
            InitializeComponent();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets/sets the nodes shown on this <see cref="EffectDialog"/>.
        /// </summary>
        public IEnumerable<Node> Nodes {
            get {
                return effectControl.Nodes;
            }
            set {
                effectControl.Nodes = value;
            }
        }
        #endregion

        #region Methods
        public void Commit() {
            effectControl.Commit();
        }
        #endregion
    }
}
