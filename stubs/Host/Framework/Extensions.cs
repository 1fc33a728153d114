// Stand-in for the host client's JALLATIX.EIVS.CoreService library: extension methods for collections, enums, language and dispatcher.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using JALLATIX.EIVS.CoreService.Services;

namespace JALLATIX.EIVS.CoreService.Extensions
{
    public static class CollectionExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (T item in items.ToList())
            {
                action(item);
            }
        }

        public static IEnumerable<T> Distinct<T, TKey>(this IEnumerable<T> items, Func<T, TKey> keySelector)
        {
            HashSet<TKey> seen = new HashSet<TKey>();
            return items.Where(p => seen.Add(keySelector(p)));
        }

        // Several values under one code: the first is stored under the code itself, the n-th further one under
        // "code\u0001n", so dict[code] and ContainsKey(code) see the first and the *Duplicate helpers see all.
        public static void AddDuplicateKey<TValue>(this Dictionary<string, TValue> dict, string key, TValue value)
        {
            if (DuplicateValues(dict, key).Contains(value))
            {
                return;
            }
            string slot = key;
            for (int n = 1; dict.ContainsKey(slot); n++)
            {
                slot = key + "\u0001" + n;
            }
            dict[slot] = value;
        }

        public static bool ContainsKeyDuplicate<TValue>(this Dictionary<string, TValue> dict, string key, Func<TValue, bool> predicate)
        {
            return DuplicateValues(dict, key).Any(predicate);
        }

        public static Dictionary<string, T> ToDictionaryDuplicate<T>(this IEnumerable<T> items, Func<T, string> keySelector)
        {
            Dictionary<string, T> dict = new Dictionary<string, T>();
            foreach (T item in items)
            {
                dict.AddDuplicateKey(keySelector(item), item);
            }
            return dict;
        }

        private static IEnumerable<TValue> DuplicateValues<TValue>(Dictionary<string, TValue> dict, string key)
        {
            TValue value;
            string slot = key;
            for (int n = 1; dict.TryGetValue(slot, out value); n++)
            {
                yield return value;
                slot = key + "\u0001" + n;
            }
        }
    }

    public static class StringExtensions
    {
        public static string FindResource(this string key)
        {
            return ResourcesService.FindLanguageResource(key);
        }

        // The text of "{ViewModelType}.{key}", else the text of key.
        public static string GetLanguageViewModelStr(this object viewModel, string key)
        {
            string scoped = viewModel.GetType().Name + "." + key;
            string text = ResourcesService.FindLanguageResource(scoped);
            return text == scoped ? ResourcesService.FindLanguageResource(key) : text;
        }
    }

    public static class EnumExtensions
    {
        // The value's [Description] text, else its name.
        public static string GetAttributeName(this Enum value)
        {
            string name = value.ToString();
            FieldInfo field = value.GetType().GetField(name);
            DescriptionAttribute attribute = field == null ? null : field.GetCustomAttribute<DescriptionAttribute>();
            return attribute == null ? name : attribute.Description;
        }
    }

    public static class DispatcherExtention
    {
        public static void CheckAndInvoke(this System.Windows.Threading.Dispatcher dispatcher, Action action)
        {
            if (dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.Invoke(action);
            }
        }

        public static void CheckAndBeginInvoke(this System.Windows.Threading.Dispatcher dispatcher, Action action)
        {
            if (dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.BeginInvoke(action);
            }
        }
    }
}
