/*
 * The contract that every tally-light backend implements: a lifecycle (Init, Destory),
 * connection-state queries, several Send overloads, a startup frame, and a Callback event that
 * subclasses raise through OnCallback. Equality and hashing use only GetName.
 */
using System;

namespace NortaRix
{
    public abstract class AbstractTallyLight
    {
        public abstract void Destory();

        public abstract void Init();
        public abstract bool IsConnected();

        public abstract void Send(byte[] buffer);

        public abstract void Send(int tallyLightNumber, int state);
        public abstract void Send(int pinNumber);
        public abstract void Send(int[] tallyLightNumbers, int[] states);
        public abstract string GetName();
        public abstract void SendStartupData();
        public abstract TallyLightConnectStatus GetConnectStatus();
        public abstract Exception GetLastException();

        public event EventHandler<TallyLightEventArgs> Callback;
        public void OnCallback(TallyLightEventArgs e)
        {
            Callback?.Invoke(this,e);
        }


        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            // Because the GetType check comes first, instances of different subclasses are never
            // equal, even when their names match.
            return GetName().Equals((obj as AbstractTallyLight).GetName());
        }

        public override int GetHashCode()
        {
            return GetName().GetHashCode();
        }
    }
}
