/*
 * Exposes a TextBlock to UI Automation as a control element, so automation clients list it in the
 * control view.
 */
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace Fdi.Ui.View
{
    class CustomTextBlockAutomationPeer : TextBlockAutomationPeer
    {
        public CustomTextBlockAutomationPeer(TextBlock owner)
            : base(owner)
        {
        }

        protected override bool IsControlElementCore()
        {
            return true;
        }
    }
}
