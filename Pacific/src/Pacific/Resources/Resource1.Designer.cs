namespace Pacific.Resources
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0"), global::System.Diagnostics.DebuggerNonUserCodeAttribute(), global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]

    internal class Resource1
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resource1()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(Resource1.resourceMan, null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Pacific.Resources.Resource1", typeof(Resource1).Assembly);
                    Resource1.resourceMan = temp;
                }

                return Resource1.resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]

        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return Resource1.resourceCulture;
            }

            set
            {
                Resource1.resourceCulture = value;
            }
        }

        internal static global::System.Drawing.Icon _081
        {
            get
            {
                object obj = ResourceManager.GetObject("_081", resourceCulture);

                return ((global::System.Drawing.Icon)(obj));
            }
        }

        internal static global::System.Drawing.Icon A_Z
        {
            get
            {
                object obj = ResourceManager.GetObject("A_Z", resourceCulture);

                return ((global::System.Drawing.Icon)(obj));
            }
        }

        internal static global::System.Drawing.Icon Exit
        {
            get
            {
                object obj = ResourceManager.GetObject("Exit", resourceCulture);

                return ((global::System.Drawing.Icon)(obj));
            }
        }

        internal static global::System.Drawing.Icon filter
        {
            get
            {
                object obj = ResourceManager.GetObject("filter", resourceCulture);

                return ((global::System.Drawing.Icon)(obj));
            }
        }

        internal static global::System.Drawing.Icon first_pg
        {
            get
            {
                object obj = ResourceManager.GetObject("first_pg", resourceCulture);

                return ((global::System.Drawing.Icon)(obj));
            }
        }

        internal static global::System.Drawing.Icon frst_pag
        {
            get
            {
                object obj = ResourceManager.GetObject("frst_pag", resourceCulture);

                return ((global::System.Drawing.Icon)(obj));
            }
        }

        internal static global::System.Drawing.Icon Help
        {
            get
            {
                object obj = ResourceManager.GetObject("Help", resourceCulture);

                return ((global::System.Drawing.Icon)(obj));
            }
        }

        internal static global::System.Drawing.Icon last_pag
        {
            get
            {
                object obj = ResourceManager.GetObject("last_pag", resourceCulture);

                return ((global::System.Drawing.Icon)(obj));
            }
        }

        internal static global::System.Drawing.Icon last_pg
        {
            get
            {
                object obj = ResourceManager.GetObject("last_pg", resourceCulture);

                return ((global::System.Drawing.Icon)(obj));
            }
        }

        internal static global::System.Drawing.Icon PRINT7
        {
            get
            {
                object obj = ResourceManager.GetObject("PRINT7", resourceCulture);

                return ((global::System.Drawing.Icon)(obj));
            }
        }

        internal static global::System.Drawing.Icon refresh
        {
            get
            {
                object obj = ResourceManager.GetObject("refresh", resourceCulture);

                return ((global::System.Drawing.Icon)(obj));
            }
        }

        internal static global::System.Drawing.Icon Save
        {
            get
            {
                object obj = ResourceManager.GetObject("Save", resourceCulture);

                return ((global::System.Drawing.Icon)(obj));
            }
        }

        internal static global::System.Drawing.Icon User4
        {
            get
            {
                object obj = ResourceManager.GetObject("User4", resourceCulture);

                return ((global::System.Drawing.Icon)(obj));
            }
        }
    }
}
