/*
 * Shows phone message boxes through the XNA Guide: a plain notice, a purchase offer and a two-step
 * request to rate the game. Each entry point first spins until the Guide is no longer visible,
 * because a second box cannot be opened while one is showing. The box closes asynchronously, and a
 * callback maps the chosen button index, in option-list order, to an action. The rating flow keeps
 * a "rated" flag in StorageManager so that the unforced prompt is not shown again once that flag
 * is 1.
 */
using System;
using System.Collections.Generic;

using Microsoft.Phone.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

using ValmeLor.Utility;
using ValmeLor.Storage;

namespace ValmeLor.OS
{
    public class OSControls
    {
        /// <summary>
        /// Does nothing.
        /// </summary>
        public static void Initialize(Game gameMain)
        {
            
        }

        public static void Prompt(string title, string text)
        {
            try
            {
                do
                {
                } while (Guide.IsVisible);

                var options = new List<string>();
                options.Add("OK");
                // With no callback, the chosen button is never read.
                Guide.BeginShowMessageBox(title, text, options, 0, MessageBoxIcon.None, null, null);
            }
            catch { }
        }

        public static void BuyGamePrompt(string title, string text)
        {
            try
            {
                do
                {
                } while (Guide.IsVisible);

                var options = new List<string>();
                options.Add("OK");
                options.Add("Cancel");
                // If opening the box throws, the catch discards it and no prompt appears.
                Guide.BeginShowMessageBox(title, text, options, 0, MessageBoxIcon.None, PromptPurchase, null);
            }
            catch { }
        }

        private static void PromptPurchase(IAsyncResult ar)
        {
            try
            {
                do
                {
                } while (Guide.IsVisible);

                var result = Guide.EndShowMessageBox(ar);
                // EndShowMessageBox returns null when the box is dismissed without a choice. Index
                // 0 is "OK".
                if (result != null)
                {
                    if (result == 0)
                    {
                        Guide.ShowMarketplace(PlayerIndex.One);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Set on each rating prompt and read by both callbacks, so a later prompt's title replaces
        /// an earlier one.
        /// </summary>
        static string GameTitle = "";
        public static void RateGamePrompt(string gameTitle)
        {
            GameTitle = gameTitle;
            
            try
            {
                do
                {
                } while (Guide.IsVisible);

                // Any stored value other than 1 lets the prompt show.
                if (StorageManager.GetData("rated") != 1)
                {
                    var options = new List<string>();
                    options.Add("yes");
                    options.Add("no");
                    Guide.BeginShowMessageBox(GameTitle, "Are you enjoying " + GameTitle + "?", options, 0, MessageBoxIcon.None, RateGameCallback, null);
                }
            }
            catch { }
        }

        public static void RateGamePrompt(string gameTitle, string message, bool force)
        {
            GameTitle = gameTitle;

            try
            {
                do
                {
                } while (Guide.IsVisible);

                // Force shows the prompt even when "rated" is already 1.
                if (force)
                {
                    var options = new List<string>();
                    options.Add("yes");
                    options.Add("no");
                    Guide.BeginShowMessageBox(GameTitle, message, options, 0, MessageBoxIcon.None, RateGameCallback, null);
                }
                else if ( StorageManager.GetData("rated") != 1)
                {
                    var options = new List<string>();
                    options.Add("yes");
                    options.Add("no");
                    Guide.BeginShowMessageBox(GameTitle, message, options, 0, MessageBoxIcon.None, RateGameCallback, null);
                }
            }
            catch { }
        }

        private static void RateGameCallback(IAsyncResult ar)
        {
            do
            {
            } while (Guide.IsVisible);

            try
            {
                var result = Guide.EndShowMessageBox(ar);
                if (result != null)
                {
                    // Index 0 is "yes" and opens the second box, which asks for a Marketplace
                    // review.
                    if (result == 0)
                    {
                        var options = new List<string>();
                        options.Add("Yes");
                        options.Add("No");

                        do
                        {
                        } while (Guide.IsVisible);

                        Guide.BeginShowMessageBox(GameTitle, "Please rate " + GameTitle + " 5 Stars in the Marketplace!\n(Remember to press the stars!)", options, 0, MessageBoxIcon.None, RateGameCallbackStore, null);
                    }
                }

                if (result != null)
                {
                    // Index 1 is "no". The flag is saved so that the unforced prompt stops
                    // appearing.
                    if (result == 1)
                    {
                        //Store
                        StorageManager.StoreData("rated", 1);
                        StorageManager.SaveDataToStorage();
                    }
                }
            }
            catch (Exception e)
            {
                Monitor.HandleException(e, "Rate game callback failed");
            }
        }

        private static void RateGameCallbackStore(IAsyncResult ar)
        {
            do
            {
            } while (Guide.IsVisible);

            try
            {
                // Index 0 is "Yes" and opens the review page. The flag is then stored on either
                // answer, or when the box is dismissed.
                var result = Guide.EndShowMessageBox(ar);
                if (result != null)
                {
                    if (result == 0)
                    {
                        var marketplaceReviewTask = new MarketplaceReviewTask();
                        marketplaceReviewTask.Show();
                    }
                }

                //Store
                StorageManager.StoreData("rated", 1);
                StorageManager.SaveDataToStorage();
            }
            catch (Exception e)
            {
                Monitor.HandleException(e, "Rate game callback store failed");
            }
        }
    }
}
