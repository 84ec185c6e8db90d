/*
 * Parses URL strings with System.Uri to read their query parameters or to cut away the query and
 * the last path segment.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace belbeNex.Helper
{
    public static class UrlHelper
    {
        public static Dictionary<string,string> GetUrlParameters(string url)
        {
            // A relative or malformed URL makes the Uri constructor throw, and the exception
            // reaches the caller.
            var uri = new Uri(url);
            var dictionary = new Dictionary<string,string>();

            // Pieces with anything other than exactly one '=' are skipped. For a repeated key, the
            // first value is kept. Keys and values are not URL-decoded.
            var parametersPairs = uri.Query.Replace("?","").Split('&');

            foreach(var singlePair in parametersPairs)
            {
                var pair = singlePair.Split('=');
                if (pair.Count() == 2)
                {
                    if (dictionary.ContainsKey(pair[0]) == false)
                    {
                        dictionary.Add(pair[0],pair[1]);
                    }
                }
            }

            return dictionary;
        }

        public static string GetUrlPathWithoutPage(string url)
        {
            var uri = new Uri(url);

            if (!string.IsNullOrEmpty(uri.Query))
            {
                url = url.Replace(uri.Query,"");
            }

            string[] parts = url.Split('/');

            if (!string.IsNullOrEmpty(parts.Last()))
            {
                url = url.Substring(0, url.Length - parts.Last().Length);
            }

            return url;
        }
    }
}
