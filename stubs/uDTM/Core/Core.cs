// Stand-in for the maker's uDTM framework (uDTM.Core, uDTM.Core2: the DTM's UI connectors and FDT user messages), which can't be had: see README.md.
using System;
using System.Collections.Generic;
using System.Windows;

namespace uDTM.Core
{
    public interface IUDtmUIConnector
    {
        /// <summary>Shows a serialised <see cref="FDTUserMessage"/> and answers the <see cref="ResultMessage"/> chosen.</summary>
        string ShowUserDialog(string userMessage);
    }

    public class FDTUserMessage
    {
        public string Title { get; set; }

        public List<TextLine> TextLine { get; set; }

        public MessageButtons MessageButtons { get; set; }

        public MessageType MessageType { get; set; }

        public ResultMessage ResultMessage { get; set; }

        public MessageDefault MessageDefault { get; set; }
    }

    public class TextLine
    {
        public string String { get; set; }
    }

    public enum MessageButtons
    {
        OK,
        OKCancel,
        YesNo,
        YesNoCancel,
    }

    public enum MessageType
    {
        information,
        question,
        warning,
        error,
    }

    public enum ResultMessage
    {
        ok,
        Cancel,
        yes,
        no,
    }

    public enum MessageDefault
    {
        AccessDeniedOnWrite,
    }

    public static class FdtUserMessageConversions
    {
        public static MessageButtons ConvertToFdtMessageButtons(this MessageBoxButton buttons)
        {
            switch (buttons)
            {
                case MessageBoxButton.OKCancel:
                    return MessageButtons.OKCancel;
                case MessageBoxButton.YesNo:
                    return MessageButtons.YesNo;
                case MessageBoxButton.YesNoCancel:
                    return MessageButtons.YesNoCancel;
                default:
                    return MessageButtons.OK;
            }
        }

        public static MessageType ConvertToFdtMessageType(this MessageBoxImage image)
        {
            switch (image)
            {
                case MessageBoxImage.Error:
                    return MessageType.error;
                case MessageBoxImage.Question:
                    return MessageType.question;
                case MessageBoxImage.Warning:
                    return MessageType.warning;
                default:
                    return MessageType.information;
            }
        }

        public static MessageBoxResult ConvertToWinMsgBoxResult(this ResultMessage result)
        {
            switch (result)
            {
                case ResultMessage.ok:
                    return MessageBoxResult.OK;
                case ResultMessage.yes:
                    return MessageBoxResult.Yes;
                case ResultMessage.no:
                    return MessageBoxResult.No;
                default:
                    return MessageBoxResult.Cancel;
            }
        }
    }

    /// <summary>The arguments of a built-in that an EDD action asks the UI to run.</summary>
    public class BuiltinArgs
    {
    }

    public delegate void HandleActionRequest(object sender, BuiltinArgs builtinArgs);
}

namespace uDTM.Core2
{
    /// <summary>The frame side of the UI's device requests: each answer comes back later under its invoke id.</summary>
    public interface IUDtmUIConnector2
    {
        void Cancel(string invokeId);

        void Browse(string instanceId, string invokeId, string editContextReference, string nodeToBrowse);

        void CreateSubscription(string instanceId, string invokeId, string editContextReference, uint requestedUpdateRate);

        void DeleteSubscription(string instanceId, string invokeId, string subscriptionId);

        void Subscribe(string instanceId, string invokeId, string subscriptionId, string monitoredItemsToAdd, bool returnInnerErrorInfo);

        void Unsubscribe(string instanceId, string invokeId, string subscriptionId, string monitoredItemIds);

        void Read(string instanceId, string invokeId, string editContextReference, string attributesToRead, bool returnInnerErrorInfo, uint maxAge);

        void Write(string instanceId, string invokeId, string editContextReference, string variablesToWrite, bool returnInnerErrorInfo);

        void InitLock(string instanceId, string invokeId, string node, string context);

        void ExitLock(string instanceId, string invokeId, string node);

        void InitDirectAccess(string instanceId, string invokeId, string context);

        void ExitDirectAccess(string instanceId, string invokeId, bool invalidateCache);

        void Transfer(string instanceId, string invokeId, string sendData);

        void CreateEditContext(string instanceId, string invokeId, string editContextReference);

        void CloseEditContext(string instanceId, string invokeId, string editContextReference);

        void CommitEditContext(string instanceId, string invokeId, string editContextReference, bool applyChanges);

        void InvokeAction(string invokeId, string instanceId, string editContextReference, Guid invokeActionId, string node);

        void SendActionResponse(string instanceId, string invokeId, Guid transactionId, string response);

        void GetUipPackageStream(string invokeId, Guid uuid, string packageId, string packagePath);
    }
}
