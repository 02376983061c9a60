/*
 * Keeps a process-wide list of language resources with one primary resource and routes text
 * lookups through them. Either Initialize overload resets the list to just the new primary
 * resource. AddLanguageResource can then append more, each reachable by its name. The GetText
 * overloads all funnel into one method that picks the primary or a named resource, looks up the
 * key, then applies the format parameters and the text case. SetLanguageTag forwards a tag to
 * every resource, and both support checks need every resource to agree. Until Initialize runs, the
 * primary resource is null and every GetText returns null.
 */
using Ixtelin.Language;
using Ixtelin.Toolkit.Controls;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixtelin.Toolkit.Language
{
    public static class LanguageService
    {
        static LanguageService()
        {
            _resources = new List<ILanguageResource>();
        }

        /// <summary>
        /// Resources are kept in registration order, which also decides which one wins a name
        /// lookup.
        /// </summary>
        static List<ILanguageResource> _resources;

        static ILanguageResource _resource;
        public static ILanguageResource Resource
        {
            get
            {
                return _resource;
            }
        }

        public static bool IsInitialized
        {
            get
            {
                return _resource != null;
            }
        }

		public static void Initialize(string dirPath, LanguageLocateModes locateMode)
        {
            _resource = new DefaultLanguageResource(dirPath, locateMode);

            // Clearing first drops any resources added before this call, so AddLanguageResource
            // should follow Initialize.
            _resources.Clear();
            _resources.Add(_resource);
        }

        public static void Initialize(ILanguageResource resource)
        {
            _resource = resource;

            _resources.Clear();
            _resources.Add(_resource);
        }


        public static void AddLanguageResource(ILanguageResource resource)
        {
            if (resource == null) throw new ArgumentNullException("resource");
            // Adding the same instance again is ignored rather than rejected.
            if (_resources.Any(p => p == resource))
                return;

            if (!string.IsNullOrEmpty(resource.Name))
            {
                // Names clash ignoring case, so adding "main" when "Main" exists throws. Unnamed
                // resources skip this check and can only be reached as the primary.
                if (_resources.Any(p => string.Equals(p.Name, resource.Name, StringComparison.OrdinalIgnoreCase)))
                    throw new ApplicationException("Resource name already exist: " + resource.Name);
            }

            _resources.Add(resource);
        }

        public static bool IsSupported(string languageTag)
        {
            // All is true for an empty list, so before any resource is registered, every tag
            // reports as supported. The same holds for IsContains.
            return _resources.All(p => p.IsSupported(languageTag));
        }

        public static bool IsContains(string languageTag)
        {
            return _resources.All(p => p.IsContains(languageTag));
        }

        public static void SetLanguageTag(string ietfLanguageTag)
        {
            foreach (var res in _resources)
            {
                res.SetLanguageTag(ietfLanguageTag);
            }
        }


        public static string GetText(string key)
        {
            // TextCases.Orginal leaves the text's case unchanged; the null parameters skip
            // formatting.
            return GetText(null, key, TextCases.Orginal, null);
        }

        public static string GetText(string key, TextCases textCase)
        {
            return GetText(null, key, textCase, null);
        }

        public static string GetText(string resourceName, string key, TextCases textCase)
        {
            return GetText(resourceName, key, textCase, null);
        }

        public static string GetText(string key, params object[] parameters)
        {
            return GetText(null, key, TextCases.Orginal, parameters);
        }

        /// <summary>
        /// A call with exactly two strings binds here rather than to the key-plus-parameters
        /// overload, because string matches string better than object. The first string is
        /// therefore read as a resource name.
        /// </summary>
        public static string GetText(string resourceName, string key, params object[] parameters)
        {
            return GetText(resourceName, key, TextCases.Orginal, parameters);
        }

        public static string GetText(string key, TextCases textCase, params object[] parameters)
        {
            return GetText(null, key, textCase, parameters);
        }

        public static string GetText(string resourceName, string key, TextCases textCase, params object[] parameters)
        {
            // An unknown resource name returns null instead of throwing.
            var resource = TryGetResource(resourceName);
            if (resource == null)
                return null;
            var text = resource[key];
            // Formatting and case changes apply only to non-empty text, so a missing key comes
            // back as the indexer returned it.
            if (!string.IsNullOrEmpty(text))
            {
                // Only a null array skips formatting; an empty params array from a call with no
                // extra arguments still goes through FormatString.
                if (parameters != null)
                    text = TextHelper.FormatString(text, parameters);
                if (textCase != TextCases.Orginal)
                    text = TextHelper.ApplyTextCase(text, textCase);
            }
            return text;
        }


        private static ILanguageResource TryGetResource(string resourceName)
        {
            // An empty name means the primary resource. Otherwise the first resource whose name
            // matches ignoring case is returned, and the primary can also be found by its own
            // name.
            if (string.IsNullOrEmpty(resourceName)) return Resource;

            foreach (var res in _resources)
            {
                if (string.Equals(res.Name, resourceName, StringComparison.OrdinalIgnoreCase)) return res;
            }

            return null;
        }
    }
}
