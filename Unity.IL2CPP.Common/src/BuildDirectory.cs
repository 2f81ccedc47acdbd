/*
 * Names paths inside a build root: tests/BCLExtensions/net471 and profiles are computed from the
 * root on each access. Default creates one instance rooted at "build" under CommonPaths.Il2CppRoot
 * on first use and reuses it afterward.
 */
using System.IO;
using NiceIO;

namespace Unity.IL2CPP.Common
{
    public class BuildDirectory
    {
        private readonly NPath _root;
        private readonly TestsDirectory _tests;

        public BuildDirectory(NPath root)
        {
            _root = root;
            _tests = new TestsDirectory(this);
        }

        static BuildDirectory _default;

        public static BuildDirectory Default
        {
            get
            {
                // Built on the first read and kept for later reads.
                if (_default == null)
                    _default = new BuildDirectory(CommonPaths.Il2CppRoot.Combine("build"));

                return _default;
            }
        }

        public NPath Root => _root;
        public TestsDirectory Tests => _tests;
        public NPath Profiles => _root.Combine("profiles");

        public class TestsDirectory
        {
            private readonly BuildDirectory _parent;

            public TestsDirectory(BuildDirectory parent)
            {
                _parent = parent;
            }

            private NPath Path => _parent.Root.Combine("tests");
            public NPath BCLExtensions => Path.Combine("BCLExtensions", "net471");
        }
    }
}
