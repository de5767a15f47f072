/*
 * Common contract of parameter view models: change state, modification state and failure, class,
 * label visibility, read-only, enabled and focused flags, template type and the UID parameter.
 * Editing goes through PrepareModification, CompleteModification and FailModification, with an
 * optional Exception continuation on the first two.
 */
using System;
using Fdi.Ui.DataModel;

namespace Fdi.Ui.ViewModel
{
    public interface IParameterViewModelBase : IContentViewModelBase, IItemWithChangeState
    {
        bool IsUpdatingServerValue { get; }

        ModificationFailure ModificationFailure { get; }

        ModificationState ModificationState { get; }

        ParameterClassT? Class { get; }

        void ControlModify();

        bool IsLabelVisible { get; }

        void PrepareModification(Action<Exception> continuation = null);

        bool IsReadOnly { get; }

        UiTemplateType UiTemplateType { get; }

        void CompleteModification(object newValue, Action<Exception> continuation = null);

        void FailModification();

        bool IsEnabled { get; }

        bool IsFocused { get; }

        ParameterT UidParameter { get; }
    }
}
