/*
 * Turns a property's video tour link into something a web view can show. GetVideoLink without
 * arguments picks a builder by VideoTourLinkType. Vimeo and YouTube links are rewritten to their
 * embed player URLs and wrapped in an iframe page, Facebook links go into the Facebook video
 * plugin markup, and plain video links go into an HTML5 video element. Each builder HTML-encodes
 * the final URL before placing it in the page, and Property must be set before the call.
 */
using TorreLor.Model;
using TorreLor.View;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Xamarin.Forms;

namespace TorreLor.ViewModel.Property
{
    public class VideoTourPageViewModel : BaseNavigationPageViewModel
    {
        #region Field
        private string videoTourLink;
        PropertyModel property;
        string widthR;
        string heightR;
        bool isWebVideo;
        #endregion
        #region Property
        public string VideoTourLink
        {
            get { return videoTourLink; }
            set
            {
                videoTourLink = value;
                NotifyPropertyChanged(nameof(VideoTourLink));
            }
        }
        public PropertyModel Property
        {
            get { return property; }
            set
            {
                property = value;
                NotifyPropertyChanged(nameof(Property));
            }
        }

        public string WidthR
        {
            get { return widthR; }
            set
            {
                widthR = value;
                NotifyPropertyChanged(nameof(WidthR));
            }
        }
        public string HeightR
        {
            get { return heightR; }
            set
            {
                heightR = value;
                NotifyPropertyChanged(nameof(HeightR));
            }
        }
        /// <summary>
        /// Set only by GetVideoLink, which never sets it back to false.
        /// </summary>
        public bool IsWebVideo
        {
            get { return isWebVideo; }
            set
            {
                isWebVideo = value;
                NotifyPropertyChanged(nameof(IsWebVideo));
            }
        }
        #endregion
        #region Methods
        public VideoTourPageViewModel(BindableObject page) : base(page)
        {
        }
        public string GetVideoLink()
        {
            // Each recognised type sets IsWebVideo to true and returns an HTML page; any other
            // type returns the raw link and leaves IsWebVideo as it was.
            switch (this.Property.VideoTourLinkType)
            {
                case VideoTourLinkType.VimeoVideo:
                    {
                        IsWebVideo = true;
                        string vimeoAdd = GetVimeoLink(this.Property.VideoTourLink);
                        return vimeoAdd;
                    }
                case VideoTourLinkType.YouTubeVideo:
                    {
                        IsWebVideo = true;
                        string youtubevideoadd = GetYoutubeLink(this.Property.VideoTourLink);
                        return youtubevideoadd;
                    }
                case VideoTourLinkType.FacebookVideo:
                    {
                        IsWebVideo = true;
                        string facebookvideo = GetFacebookLink(this.Property.VideoTourLink);
                        return facebookvideo;
                    }
                case VideoTourLinkType.Video:
                    {
                        IsWebVideo = true;
                        string videoadd = GetVideoLink(this.Property.VideoTourLink);
                        return videoadd;
                    }
                default:
                    return this.Property.VideoTourLink;
            }
        }
        public string GetYoutubeLink(string VideoTourLink)
        {
            var link = VideoTourLink.Substring(VideoTourLink.LastIndexOf('/') + 1);
            if (link.Contains("watch"))
            {
                link = link.Replace("v=", "");
                if (link.Contains("&") || link.Contains("?"))
                {
                    if (link.Contains("?"))
                    {
                        link = link.Remove(0, link.IndexOf('?') + 1);
                    }
                    if (link.Contains("&"))
                    {
                        link = link.Remove(link.IndexOf('&'), link.Length - link.IndexOf('&'));
                    }
                }
            }
            // Assigns the parameter, which shadows the VideoTourLink property, so the bound
            // property is left unchanged.
            VideoTourLink = "https://www.youtube.com/embed/" + link;

            // The rel, modestbranding and showinfo options are appended after the encoded embed
            // URL inside the iframe src.
            return @"
                        <html style='margin:0px;padding:0px'>
                        <body style='margin:0px;padding:0px;background-color:black'>
                        <iframe width='100%' Height='100%' src='{source}?rel=0&modestbranding=1&showinfo=0' frameborder='0' allowfullscreen />
                        </body></html>".Replace("{source}", WebUtility.HtmlEncode(VideoTourLink));
        }
        /// <summary>
        /// Loads the Facebook JavaScript SDK, which renders the fb-video div from the encoded link
        /// in data-href; the link itself is not rewritten.
        /// </summary>
        public string GetFacebookLink(string VideoTourLink)
        {
            return @"
                        <html style='margin:0px;padding:0px'>
                        <body style='margin:0px;padding:0px;background-color:black'>
                          <div id='fb-root'></div>
                            <script async defer src = 'https://connect.facebook.net/en_US/sdk.js#xfbml=1&version=v3.2'></script>
                                <div class='fb-video' data-href='{source}' data-show-text='false' data-allowfullscreen='true' data-autoplay='true' >
                                <div class='fb-xfbml-parse-ignore'>
                                </div>
                            </div>
                        </body></html>".Replace("{source}", WebUtility.HtmlEncode(VideoTourLink));
        }
        /// <summary>
        /// Overload of GetVideoLink that takes a URL and plays it directly in an HTML5 video
        /// element with controls; the inner text shows only if the web view cannot play it.
        /// </summary>
        public string GetVideoLink(string VideoTourLink)
        {
            return @"
                        <html style='margin:0px;padding:0px'>
                        <body style='margin:0px;padding:0px;background-color:black'>
                        <video src='{source}' width='100%' Height='100%' class='vid' controls='controls' frameborder='0' allowfullscreen>
                            This video is unsupported.
                        </video>
                        </body></html>".Replace("{source}", WebUtility.HtmlEncode(VideoTourLink));
        }

        public string GetVimeoLink(string VideoTourLink)
        {
            var link = VideoTourLink;
            if (!VideoTourLink.Contains("player"))
            {
                string _link;
                if (VideoTourLink.Count(f => f == '/') == 3)
                {
                    _link = VideoTourLink.Replace("vimeo.com/", "");
                    if (_link.Contains("/"))
                    {
                        _link = _link.Remove(0, _link.IndexOf("/") + 1);
                    }
                    if (_link.StartsWith("/"))
                    {
                        _link = _link.Replace(@"/", "");
                    }
                }
                else
                {
                    _link = VideoTourLink.Replace("vimeo.com/", "");
                    if (_link.Contains("/"))
                    {
                        _link = _link.Remove(0, _link.IndexOf("/") + 1);
                    }
                    if (_link.Contains("/"))
                    {
                        _link = _link.Remove(_link.LastIndexOf("/"), _link.Length - _link.LastIndexOf("/"));
                    }
                    if (_link.StartsWith("/"))
                    {
                        _link = _link.Replace(@"/", "");
                    }
                }
                link = "https://player.vimeo.com/video/" + _link;
            }

            // Same iframe page as the YouTube builder, with the player URL HTML-encoded.
            return @"
                        <html style='margin:0px;padding:0px'>
                        <body style='margin:0px;padding:0px;background-color:black'>
                        <iframe width='100%' Height='100%' src='{source}?rel=0&modestbranding=1&showinfo=0' frameborder='0' allowfullscreen />
                        </body></html>".Replace("{source}", WebUtility.HtmlEncode(link));
        }

        #endregion
    }
}
