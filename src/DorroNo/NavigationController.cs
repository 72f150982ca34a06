using System;
using System.Collections.Generic;

namespace DorroNo
{
    /// <summary>
    /// NavigationController Class
    /// </summary>
    //Main Interfaces
    // 1. NavigateToNew
    // 2. GetBackUri
    // 3. GetForwardUri
    // 4. ReplaceBackUri

    public class NavigationController
    {
        /// <summary>
        /// sCurrent is on neither stack. sBack holds earlier pages with the most recent on top, and
        /// sForward holds pages left by going back.
        /// </summary>
        private Stack<string> sBack = new Stack<string>();
        private Stack<string> sForward = new Stack<string>();
        private string sCurrent;

        /// <summary>
        /// Gets a value indicating whether Back navigation is possible
        /// </summary>
        public bool CanGoBack
        {
            get
            {
                if (sBack.Count == 0)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether forward navigation is possible
        /// </summary>
        public bool CanGoForward
        {
            get
            {
                if (sForward.Count == 0)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Navigates to new page
        /// </summary>
        /// <param name="uri">new page uri</param>
        public void NavigateToNew(string uri)
        {
            // On the first navigation sCurrent is still empty, so nothing is pushed.
            if (!string.IsNullOrEmpty(sCurrent))
            {
                AddToBackStack(sCurrent);
            }
            sCurrent = uri;
            // Any new navigation discards the forward history.
            sForward.Clear();
        }

        /// <summary>
        /// Adds specified uri to Back Stack
        /// </summary>
        /// <param name="uri">Uri to be added</param>
        private void AddToBackStack(string uri)
        {
            sBack.Push(uri);
        }

        /// <summary>
        /// Gets the Back Uri
        /// </summary>
        /// <returns>Back uri</returns>
        public string GetBackUri()
        {
            if (CanGoBack)
            {
                if(!string.IsNullOrEmpty(sCurrent))
                {
                    sForward.Push(sCurrent);
                }
                sCurrent = sBack.Pop();
                return sCurrent;
            }
            // An empty string means there was no page to return to, and the state stays unchanged.
            return string.Empty;
        }

        /// <summary>
        /// Gets the Forward Uri
        /// </summary>
        /// <returns>Forward Uri</returns>
        public string GetForwardUri()
        {
            if (CanGoForward)
            {
               
                if (!string.IsNullOrEmpty(sCurrent))
                {
                    sBack.Push(sCurrent);
                }
                sCurrent = sForward.Pop();
                return sCurrent;
            }
            return string.Empty;
        }

        /// <summary>
        /// Replaces the most recent back entry. With an empty back stack it replaces the current
        /// page instead. The forward stack is never touched.
        /// </summary>
        public void ReplaceBackUri(string newURI)
        {
            if(CanGoBack)
            {
                sBack.Pop();
                sBack.Push(newURI);
            }
            else
            {
                sCurrent = newURI;
            }
        }
    }
}
