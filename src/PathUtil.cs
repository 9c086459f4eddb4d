/*
 * String-only path helpers anchored at the Unity project folder: they turn backslashes into
 * forward slashes, convert between full paths and project-relative "Assets" paths, and split or
 * rebuild file names where every dot after the first starts an extension.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using UnityEngine;

namespace Mivador
{
    public static class PathUtil
    {
        private static char[] splitchars = new char[] { '/', '\\' };
        private static string _ProjectPath = string.Empty;

        static PathUtil()
        {
            // Application.dataPath is the Assets folder, so its parent is the project root, stored
            // with forward slashes and one trailing slash.
            _ProjectPath = FormatPath(Directory.GetParent(Application.dataPath).FullName) + "/";
        }
        public static string FormatPath(string path)
        {
            return !string.IsNullOrEmpty(path) ? path.Replace("\\", "/") : string.Empty;
        }
        public static string ProjectPath { get { return _ProjectPath; } }
        public static string RelativePath(string fullpath)
        {
            if (string.IsNullOrEmpty(fullpath))
            {
                return string.Empty;
            }
            string result = string.Empty;
            // Matching ignores case and separator style, yet the tail is cut from the untouched
            // input, so "c:\Proj\Assets\a.png" under "C:/Proj/" yields "Assets\a.png"; a path
            // outside the project yields an empty string.
            string unityPath = PathUtil.FormatPath(fullpath).ToLower();
            string projectPath = _ProjectPath.ToLower();
            if (unityPath.StartsWith(projectPath))
            {
                result = fullpath.Substring(projectPath.Length);
            }
            return result;
        }
        public static string AbsolutePath(string relativePath)
        {
            if (string.IsNullOrEmpty(relativePath))
            {
                return string.Empty;
            }
            string result = string.Empty;
            string lowerPath = relativePath.ToLower();
            // Only paths starting with assets in any case, optionally after one slash or
            // backslash, are resolved; anything else gives an empty string.
            if (lowerPath.StartsWith("assets") ||
                lowerPath.StartsWith("/assets") ||
                lowerPath.StartsWith("\\assets"))
            {
                result = FormatPath(Combine(_ProjectPath, relativePath));
            }
            return result;
        }
        public static string Combine(string path, string name)
        {
            bool b_path = string.IsNullOrEmpty(path);
            bool b_name = string.IsNullOrEmpty(name);
            if (b_name && b_path)
            {
                return string.Empty;
            }
            else if(b_name)
            {
                return path;
            }
            else if(b_path)
            {
                return name;
            }
            // All trailing separators on path and leading ones on name are trimmed before joining
            // with one slash, so ("a/b\\", "/c") gives "a/b/c"; when either side is empty the
            // other is returned unnormalized.
            return FormatPath(path.TrimEnd(splitchars) + '/' + name.TrimStart(splitchars));
        }
        public static string GetFileName(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }
            // A path ending in a separator yields an empty name, which the methods below treat as
            // having no file name.
            string[] splits = path.Split(splitchars);
            return splits.Length > 0 ? splits[splits.Length - 1] : path;
        }
        public static string GetFileNameWithoutExtension(string path)
        {
            string result = GetFileName(path);
            // Path.GetFileNameWithoutExtension strips one extension per pass, so "a.tar.gz"
            // becomes "a.tar" then "a".
            while (result.Contains("."))
            {
                result = Path.GetFileNameWithoutExtension(result);
            }
            return result;
        }
        public static string ReplaceFileNameAndExtension(string path, string newFileName)
        {
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }
            string result = path;
            string oldFileName = GetFileName(path);
            if (string.IsNullOrEmpty(oldFileName))
            {
                result = FormatPath(Combine(path, newFileName));
            }
            else
            {
                // The old name is cut from the end of the original string, so "dir\\a.txt" with
                // "b.png" becomes "dir\\" and then "dir/b.png"; a bare "a.txt" leaves an empty
                // prefix and gives just "b.png".
                result = Combine(path.Remove(path.Length - oldFileName.Length), newFileName);
                result = FormatPath(result);
            }
            return result;
        }
        public static string ReplaceFileNameOnly(string path, string newFileName)
        {
            string all_exts = AllFileExtensions(path);
            // All extensions are kept, so "d/a.tar.gz" renamed to "b" gives "d/b.tar.gz".
            return string.IsNullOrEmpty(all_exts) ? ReplaceFileNameAndExtension(path, newFileName) : ReplaceFileNameAndExtension(path, newFileName + "." + all_exts);
        }
        public static string ReplaceFileExtOnly(string path, string newExt)
        {
            string oldFileName = GetFileName(path);
            if (string.IsNullOrEmpty(oldFileName))
            {
                return FormatPath(path);
            }
            if (string.IsNullOrEmpty(newExt))
            {
                return ReplaceFileNameAndExtension(path, GetFileNameWithoutExtension(path));
            }
            else
            {
                // Every extension is replaced, not only the last, and leading dots on newExt are
                // dropped: "d/a.tar.gz" with ".zip" gives "d/a.zip".
                return ReplaceFileNameAndExtension(path, GetFileNameWithoutExtension(path) + "." + newExt.TrimStart('.'));
            }
        }
        public static string RemoveAllFileExts(string path)
        {
            return ReplaceFileNameAndExtension(path, GetFileNameWithoutExtension(path));
        }
        public static string AllFileExtensions(string path)
        {
            string result = string.Empty;
            string oldFileName = GetFileName(path);
            string newFileName = GetFileNameWithoutExtension(path);
            if (!string.IsNullOrEmpty(oldFileName) && oldFileName != newFileName)
            {
                // Removes the first dot-separated segment and its dot, so "a.tar.gz" gives
                // "tar.gz"; a name without dots is unchanged by stripping and yields an empty
                // string.
                result = oldFileName.Remove(0, oldFileName.Split('.')[0].Length + 1);
            }
            return result;
        }
        public static string LastFileExtensions(string path)
        {
            string result = string.Empty;
            string exts = AllFileExtensions(path);
            if (!string.IsNullOrEmpty(exts))
            {
                string[] list = exts.Split('.');
                result = list[list.Length - 1];
            }
            return result;
        }
    }
}
