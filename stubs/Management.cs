// スタンドイン: WMI (System.Management) の代わり。Mono では WMI が動かないため、
// アップデータが呼ぶメンバーだけを持ち、このマシンの OS バージョンを返す。
using System;
using System.Collections;
using System.Collections.Generic;

namespace System.Management
{
    public class ManagementBaseObject
    {
        private readonly Dictionary<string, object> _Properties = new Dictionary<string, object>();

        public object this[string propertyName]
        {
            get { return _Properties[propertyName]; }
            internal set { _Properties[propertyName] = value; }
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementBaseObject> _Items;

        internal ManagementObjectCollection(List<ManagementBaseObject> items)
        {
            _Items = items;
        }

        public IEnumerator GetEnumerator()
        {
            return _Items.GetEnumerator();
        }

        public void Dispose()
        {
        }
    }

    public class ManagementClass : IDisposable
    {
        private readonly string _ClassName;

        public ManagementClass(string path)
        {
            _ClassName = path;
        }

        /// <summary>Win32_OperatingSystem のみ: このマシンの OS バージョンを持つ 1 件を返す</summary>
        public ManagementObjectCollection GetInstances()
        {
            var items = new List<ManagementBaseObject>();
            // Only Win32_OperatingSystem yields an instance, holding just Version, and any other
            // class gives an empty collection. Real WMI queries the class and fills every
            // property.
            if (_ClassName == "Win32_OperatingSystem")
            {
                var os = new ManagementObject();
                os["Version"] = Environment.OSVersion.Version.ToString();
                items.Add(os);
            }
            return new ManagementObjectCollection(items);
        }

        public void Dispose()
        {
        }
    }
}
