/*
 * Keeps per-property validation messages in a dictionary and exposes them through
 * INotifyDataErrorInfo, so WPF bindings on a tree-grid row can show them. The two protected
 * helpers take rule tuples whose predicate returns true on failure. Each helper first drops the
 * property's old entry and raises ErrorsChanged even when the property passes, so the view can
 * clear stale markers. HasErrors is true while any property still has an entry.
 */
using TorleTix.UI.Components.Base;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace TorleTix.UI.Components
{
    /// <summary>
    /// BaseValidatableTreeGridItem 作为TreeGrid的行类型, 存储行数据, 并集成绑定通知增删改通知, 同时集成验证功能
    /// </summary>
    public abstract class BaseValidatableTreeGridItem : BaseBindableTreeGridItem, INotifyDataErrorInfo
    {
        public bool HasErrors => Errors.Any();

        public event EventHandler<DataErrorsChangedEventArgs>? ErrorsChanged;

        public virtual bool Validate() => true;

        public IEnumerable? GetErrors(string? propertyName)
        {
            if (propertyName == null)
                return null;

            // A null property name returns null rather than any object-level errors, and a
            // property with no entry also gives null.
            return Errors.TryGetValue(propertyName, out var errors) ? errors : null;
        }

        public void ClearAllErrors()
        {
            var propertyNames = Errors.Keys.ToArray();

            Errors.Clear();

            foreach (var propertyName in propertyNames)
                ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        protected bool Validate<T>(T value, string propertyName, params (Func<T, bool> isFail, string message)[] rules)
        {
            Errors.Remove(propertyName);

            // Runs every rule. The HashSet collapses identical messages, so two failing rules that
            // share the text "Required" store one message.
            var messages = new HashSet<string>();

            var isValid = true;

            foreach (var (isFail, message) in rules)
            {
                if (!isFail(value))
                    continue;

                isValid = false;

                messages.Add(message);
            }

            if (messages.Any())
                Errors[propertyName] = messages.ToList();

            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));

            return isValid;
        }

        /// <summary>
        /// Stops at the first failing rule in argument order, so at most one message is stored even
        /// if later rules would also fail.
        /// </summary>
        protected bool ValidateUntilFirstFailure<T>(T value, string propertyName, params (Func<T, bool> isFail, string message)[] rules)
        {
            Errors.Remove(propertyName);

            foreach (var (isFail, message) in rules)
            {
                if (!isFail(value))
                    continue;

                Errors[propertyName] = [message];
                ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));

                return false;
            }

            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));

            return true;
        }

        /// <summary>
        /// Neither helper stores an empty list: a key exists only when a rule failed, which is what
        /// lets HasErrors test for any key at all.
        /// </summary>
        protected readonly Dictionary<string, List<string>> Errors = [];
    }
}
