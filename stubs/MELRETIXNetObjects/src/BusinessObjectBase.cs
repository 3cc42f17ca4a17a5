// Stand-in for the legacy MELRETIXNetObjects engine: the common business-object contract (session, save,
// validate, errors).
using System;
using System.Collections.Generic;
using System.Linq;
using Braremex.Domain.Common;

namespace MELRETIXNetObjects
{
    public class MELRETIXErrors
    {
        public class MELRETIXErrorMsg
        {
            internal MELRETIXErrorMsg(int code, string text) { Code = code; Text = text; }
            public int Code { get; }
            public string Text { get; }
        }

        private readonly List<MELRETIXErrorMsg> _messages = new List<MELRETIXErrorMsg>();

        public int ErrorCount => _messages.Count;

        /// <summary>1-based.</summary>
        public MELRETIXErrorMsg ErrorMsg(int index) => _messages[index - 1];

        public string ToString(string separator) => string.Join(separator, _messages.Select(m => m.Text));

        public override string ToString() => ToString(Environment.NewLine);

        internal void Add(int code, string text) => _messages.Add(new MELRETIXErrorMsg(code, text));

        internal void Clear() => _messages.Clear();
    }

    /// <summary>Outcome of a save or validation (also usable where only MELRETIXNetObjects is imported).</summary>
    public struct StatusUpdateResult : IEquatable<StatusUpdateResult>
    {
        private readonly int _value;
        internal StatusUpdateResult(int value) { _value = value; }

        public static readonly StatusUpdateResult FUR_Success = new StatusUpdateResult(0);
        public static readonly StatusUpdateResult FUR_Failure = new StatusUpdateResult(1);

        public static implicit operator StatusUpdateResult(MELRETIXBusinessObjectBase.StatusUpdateResult result) => new StatusUpdateResult(result.Value);
        public static implicit operator MELRETIXBusinessObjectBase.StatusUpdateResult(StatusUpdateResult result) => new MELRETIXBusinessObjectBase.StatusUpdateResult(result._value);
        public static implicit operator ValidationResultOutcomes(StatusUpdateResult result) => result._value == 0 ? ValidationResultOutcomes.Ok : ValidationResultOutcomes.FatalError;
        public static bool operator ==(StatusUpdateResult a, StatusUpdateResult b) => a._value == b._value;
        public static bool operator !=(StatusUpdateResult a, StatusUpdateResult b) => a._value != b._value;
        public bool Equals(StatusUpdateResult other) => _value == other._value;
        public override bool Equals(object obj) => obj is StatusUpdateResult other && Equals(other);
        public override int GetHashCode() => _value;
        public override string ToString() => _value == 0 ? nameof(FUR_Success) : nameof(FUR_Failure);
    }

    public interface IPSFBO_Base : IDisposable
    {
        MELRETIXErrors Errors { get; }
        void SetSession(IPSFSession session);
        MELRETIXBusinessObjectBase.StatusUpdateResult UpdateData(IPSFNetDataItem item);
        MELRETIXBusinessObjectBase.StatusUpdateResult ValidateData(IPSFNetDataItem item);
    }

    /// <summary>Base of the business objects: saves and checks data items in the session's database.</summary>
    public class MELRETIXBusinessObjectBase : IDisposable
    {
        public struct StatusUpdateResult : IEquatable<StatusUpdateResult>
        {
            private readonly int _value;
            internal StatusUpdateResult(int value) { _value = value; }
            internal int Value => _value;

            public static readonly StatusUpdateResult FUR_Success = new StatusUpdateResult(0);
            public static readonly StatusUpdateResult FUR_Failure = new StatusUpdateResult(1);

            public static implicit operator ValidationResultOutcomes(StatusUpdateResult result) => result._value == 0 ? ValidationResultOutcomes.Ok : ValidationResultOutcomes.FatalError;
            public static bool operator ==(StatusUpdateResult a, StatusUpdateResult b) => a._value == b._value;
            public static bool operator !=(StatusUpdateResult a, StatusUpdateResult b) => a._value != b._value;
            public bool Equals(StatusUpdateResult other) => _value == other._value;
            public override bool Equals(object obj) => obj is StatusUpdateResult other && Equals(other);
            public override int GetHashCode() => _value;
            public override string ToString() => _value == 0 ? nameof(FUR_Success) : nameof(FUR_Failure);
        }

        protected IPSFSession Session { get; private set; }

        public MELRETIXErrors Errors { get; } = new MELRETIXErrors();

        public void SetSession(IPSFSession session)
        {
            Session = session ?? throw new ArgumentNullException(nameof(session));
        }

        /// <summary>Checks the item and its lists and stores them (or removes the item when marked deleted).</summary>
        public StatusUpdateResult UpdateData(IPSFNetDataItem item)
        {
            var result = ValidateData(item);
            if (result != StatusUpdateResult.FUR_Success)
                return result;
            LegacyStore.Save((PSFNetDataItem)item, RequireSession());
            return StatusUpdateResult.FUR_Success;
        }

        /// <summary>Checks the item and its lists without storing anything.</summary>
        public StatusUpdateResult ValidateData(IPSFNetDataItem item)
        {
            Errors.Clear();
            if (!(item is PSFNetDataItem dataItem))
            {
                Errors.Add(4, "Only data items of this library can be saved.");
                return StatusUpdateResult.FUR_Failure;
            }
            LegacyStore.Validate(dataItem, RequireSession(), Errors);
            return Errors.ErrorCount == 0 ? StatusUpdateResult.FUR_Success : StatusUpdateResult.FUR_Failure;
        }

        protected IPSFSession RequireSession() =>
            Session ?? throw new MelretixExceptionBase($"{GetType().Name} has no session: call SetSession first.");

        protected StatusUpdateResult Fail(int code, string text)
        {
            Errors.Clear();
            Errors.Add(code, text);
            return StatusUpdateResult.FUR_Failure;
        }

        private protected T Find<T>(Func<LegacyStore.Row, bool> match) where T : PSFNetDataItem => LegacyStore.Find<T>(RequireSession(), match);
        private protected List<T> FindAll<T>(Func<LegacyStore.Row, bool> match) where T : PSFNetDataItem => LegacyStore.FindAll<T>(RequireSession(), match);
        private protected bool Exists<T>(Func<LegacyStore.Row, bool> match) where T : PSFNetDataItem => LegacyStore.Any<T>(RequireSession(), match);
        private protected List<LegacyStore.Row> Rows<T>() where T : PSFNetDataItem => LegacyStore.RowsOf<T>(RequireSession());
        protected static bool Same(object a, object b) => CUtils.Same(a, b);

        /// <summary>The usual in-use answer: unknown, used somewhere, or not used.</summary>
        protected static IsInUse InUse(bool exists, bool used) => !exists ? IsInUse.DoesNotExist : used ? IsInUse.DefinatelyInUse : IsInUse.NotInUse;

        /// <summary>The in-use answer of a record (null: unknown) from the records that use it, as a delete is refused.</summary>
        private protected IsInUse InUse(IPSFNetDataItem item) => InUse(item != null, (item as PSFNetDataItem)?.UsedBy(RequireSession()) != null);

        public virtual void Dispose()
        {
        }
    }
}
