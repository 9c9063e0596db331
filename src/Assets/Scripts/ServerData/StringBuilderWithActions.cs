using System;
using System.Collections.Generic;
using System.Text;

namespace Assets.Scripts.ServerData
{
    // simple wrapper for sb with actions list allowing to add tasks we need to get executed before each to string conversion
    internal class StringBuilderWithActions
    {
        private StringBuilder _sb = new StringBuilder();
        /// <summary>
        /// This holds the total length already inserted by earlier actions, so later recorded
        /// positions can be shifted past it.
        /// </summary>
        private int OffsetAccum;
        internal List<Action> Actions = new List<Action>();

        public override string ToString()
        {
            // Actions run on every call and are never cleared.
            string original = _sb.ToString();
            OffsetAccum = 0;
            foreach (var a in Actions)
            {
                a();
            }
            string result = _sb.ToString();
            _sb.Clear().Append(original);
            return result;
        }
        public StringBuilderWithActions Append(string text)
        {
            _sb.Append(text);
            return this;
        }
        public StringBuilderWithActions AppendLine()
        {
            _sb.AppendLine();
            return this;
        }
        public StringBuilderWithActions AppendLine(string text)
        {
            _sb.AppendLine(text);
            return this;
        }


        /// <summary>
        /// Func that return text we need to add in place we set that action.
        /// Useful to add code that depends on other enities that might be initialized later.
        /// </summary>
        public void AddAction(Func<string> action)
        {
            // Positions are recorded in increasing order because the builder only grows. For
            // example, actions at 5 and 9 returning "ab" and "xyz" insert at 5 and then at 9+2=11.
            int pos = _sb.Length;
            Actions.Add(() =>
            {
                string text = action();
                _sb.Insert(pos + OffsetAccum, text);
                OffsetAccum += text.Length;
            });
        }
    }
}
