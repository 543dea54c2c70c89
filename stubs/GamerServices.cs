// Stand-in for Microsoft.Xna.Framework.GamerServices, the phone/console OS services (trial licence,
// message boxes, marketplace, sign-in) that MonoGame does not have. The game always runs as the trial:
// IsTrialMode answers true, and only a test's own call (SetTrialModeForTest) may change that.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;

[assembly: InternalsVisibleTo("TopTruck.Tests")]
[assembly: InternalsVisibleTo("ValmeLor.Tests")]

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum MessageBoxIcon { None, Alert, Error, Warning }

    public static class Guide
    {
        static readonly Queue<int?> m_Answers = new Queue<int?>();

        /// <summary>No OS overlay is ever shown here, so callers that wait on it go on at once.</summary>
        public static bool IsVisible { get { return false; } }

        /// <summary>Unpaid: the game is the trial.</summary>
        public static bool IsTrialMode { get; private set; } = true;

        internal static void SetTrialModeForTest(bool trial) { IsTrialMode = trial; }

        /// <summary>Queues the button that the next message box completes with (tests only).</summary>
        internal static void AnswerNextMessageBoxForTest(int? button) { m_Answers.Enqueue(button); }

        /// <summary>
        /// Writes the box to the console and completes it at once: with no choice (null) unless a
        /// test has queued an answer. The callback runs before this returns.
        /// </summary>
        public static IAsyncResult BeginShowMessageBox(string title, string text, IEnumerable<string> buttons,
            int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            Console.WriteLine("[message box] " + title + ": " + text + " [" + string.Join(" | ", buttons) + "]");
            var result = new MessageBoxResult(m_Answers.Count > 0 ? m_Answers.Dequeue() : null, state);
            if (callback != null)
                callback(result);
            return result;
        }

        public static int? EndShowMessageBox(IAsyncResult result)
        {
            return ((MessageBoxResult)result).Choice;
        }

        public static void ShowMarketplace(PlayerIndex player)
        {
            Console.WriteLine("[marketplace] opened for " + player + "; nothing is bought here");
        }

        /// <summary>Signs one local profile in at the first free player index.</summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            for (int i = 0; i < 4; i++)
            {
                if (Gamer.SignedInGamers.Exists(g => (int)g.PlayerIndex == i))
                    continue;
                var gamer = new SignedInGamer((PlayerIndex)i, "Player " + (i + 1));
                Gamer.SignedInGamers.Add(gamer);
                SignedInGamer.RaiseSignedIn(gamer);
                return;
            }
        }

        class MessageBoxResult : IAsyncResult
        {
            public readonly int? Choice;
            readonly object m_State;

            public MessageBoxResult(int? choice, object state) { Choice = choice; m_State = state; }

            public object AsyncState { get { return m_State; } }
            public WaitHandle AsyncWaitHandle { get { return new ManualResetEvent(true); } }
            public bool CompletedSynchronously { get { return true; } }
            public bool IsCompleted { get { return true; } }
        }
    }

    public class Gamer
    {
        public static readonly List<SignedInGamer> SignedInGamers = new List<SignedInGamer>();

        public string Gamertag { get; protected set; }
    }

    public class SignedInGamer : Gamer
    {
        public static event EventHandler<SignedInEventArgs> SignedIn;
        public static event EventHandler<SignedOutEventArgs> SignedOut;

        internal SignedInGamer(PlayerIndex index, string gamertag)
        {
            PlayerIndex = index;
            Gamertag = gamertag;
        }

        public PlayerIndex PlayerIndex { get; private set; }

        internal static void RaiseSignedIn(SignedInGamer gamer)
        {
            if (SignedIn != null) SignedIn(null, new SignedInEventArgs(gamer));
        }

        internal static void SignOutForTest(SignedInGamer gamer)
        {
            Gamer.SignedInGamers.Remove(gamer);
            if (SignedOut != null) SignedOut(null, new SignedOutEventArgs(gamer));
        }
    }

    public class SignedInEventArgs : EventArgs
    {
        public SignedInEventArgs(SignedInGamer gamer) { Gamer = gamer; }
        public SignedInGamer Gamer { get; private set; }
    }

    public class SignedOutEventArgs : EventArgs
    {
        public SignedOutEventArgs(SignedInGamer gamer) { Gamer = gamer; }
        public SignedInGamer Gamer { get; private set; }
    }
}
