/*
 * Delegate type for handlers receiving a uDTMList of StandardActionItem values.
 */
using uFDI.Infrastructure.Datatypes;
using uFDI.Infrastructure.Dtm.Ui;

namespace Fdi.Ui.ViewModel
{
    public delegate void StandardActionItemEventHandler(uDTMList<StandardActionItem> newActionItemSet);
}
