/*
 * Extension helpers: a generic splitter that cuts a sequence into sections, and model predicates
 * that classify discovered modules by exact, case-sensitive matches on Module.Model.
 */
using Sellelor.Discovery;
using System.Collections.Generic;

namespace Sellelor
{
    public static class Extensions
    {
        /// <summary>
        /// Runs lazily, so nothing happens until the result is enumerated. Each divider item starts
        /// a new section and becomes its first element, and items before the first divider form a
        /// leading section. For example, a, D1, b, D2 gives [a], [D1, b], [D2], and an empty source
        /// gives nothing.
        /// </summary>
        public static IEnumerable<List<T>> SplitIntoSections<T>(this IEnumerable<T> source, System.Func<T, bool>
            sectionDivider)
        {
            var current = new List<T>();
            foreach (var item in source)
            {
                if (sectionDivider(item) && current.Count > 0)
                {
                    yield return current;
                    current = new List<T>();
                }

                current.Add(item);
            }

            if (current.Count > 0)
            {
                yield return current;
            }
        }

        public static bool IsVxt(this Module module)
        {
            return new List<string> {"M9410A", "M9411A", "M9420A", "M9421A"}.Contains(module.Model);
        }

        /// <summary>
        /// This model set is a subset of IsVxt, just as IsSixPortSwitch is a subset of IsSwitch, so
        /// one module can match both predicates of a pair.
        /// </summary>
        public static bool IsVxt25(this Module module)
        {
            return new List<string> { "M9411A" }.Contains(module.Model);
        }

        public static bool IsUciu(this Module module)
        {
            return new List<string> { "M9353A", "M9353B" }.Contains(module.Model);
        }

        public static bool IsLo(this Module module)
        {
            return new List<string> { "M9347A", "M9355A" }.Contains(module.Model);
        }

        public static bool IsSwitch(this Module module)
        {
            return new List<string> { "M9155C", "M9156C", "M9157C" }.Contains(module.Model);
        }

        public static bool IsSixPortSwitch(this Module module)
        {
            return new List<string> { "M9157C" }.Contains(module.Model);
        }

        public static bool IsReference(this Module module)
        {
            return new List<string> { "M9300A" }.Contains(module.Model);
        }
    }
}
