/*
 * Attribute tagging a data source with a name, a URI-is-path flag and a sort order fixed at
 * construction, plus a Type settable later.
 */
using System;

namespace NortaRix
{
    public class NortaRixDataSourceAttribute : Attribute
    {
        // 构造函数
        public NortaRixDataSourceAttribute(string name, bool isUriPath, int sort)
        {
            Name = name;
            IsUriPath = isUriPath;
            Sort = sort;
        }

        public string Name { get; private set; }
        public bool IsUriPath { get; private set; }
        public Type Type { get; set; }
        public int Sort { get; private set; }
    }
}
