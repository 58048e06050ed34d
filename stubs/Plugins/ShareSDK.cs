// Stand-in for ShareSDK for Unity (cn.sharesdk.unity3d, the WeChat share of src/ShareScripts/ShareController.cs):
// ShareContent keeps what is shared and reports success to shareHandler; nothing leaves the machine.
// Own code, written from the callers in src/.
using System;
using System.Collections;
using UnityEngine;

namespace cn.sharesdk.unity3d
{
    /// <summary>What is shared (SetShareType takes it as int).</summary>
    public enum ContentType { Image, Webpage }

    public enum PlatformType { WeChat, WeChatMoments }

    public enum ResponseState { Success, Fail }

    /// <summary>The content of one share: title, image file, address and type.</summary>
    public class ShareContent
    {
        public string Title { get; private set; }
        public string ImagePath { get; private set; }
        public string Url { get; private set; }
        public int ShareType { get; private set; }

        public void SetTitle(string title) { Title = title; }
        public void SetImagePath(string imagePath) { ImagePath = imagePath; }
        public void SetUrl(string url) { Url = url; }
        public void SetShareType(int shareType) { ShareType = shareType; }
    }

    /// <summary>The share component (ShareController.ssdk). ShareContent keeps the content and reports success.</summary>
    public class ShareSDK : MonoBehaviour
    {
        public delegate void EventHandler(int reqID, ResponseState state, PlatformType type, Hashtable data);

        /// <summary>Called with the result of each share.</summary>
        public EventHandler shareHandler;

        /// <summary>The last share: its platform and content (null before the first).</summary>
        public PlatformType LastPlatform { get; private set; }
        public ShareContent LastContent { get; private set; }

        int reqID;

        /// <summary>Shares the content on the platform; returns the request id that shareHandler gets back.</summary>
        public int ShareContent(PlatformType platform, ShareContent content)
        {
            reqID++;
            LastPlatform = platform;
            LastContent = content;
            Console.WriteLine("[ShareSDK] " + platform + " " + (ContentType)content.ShareType + " \"" + content.Title + "\" " + content.Url + " " + content.ImagePath);
            if (shareHandler != null)
            {
                shareHandler(reqID, ResponseState.Success, platform, new Hashtable());
            }
            return reqID;
        }
    }
}
