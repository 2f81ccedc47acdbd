/*
 * Checks the dag data model: a two-node graph with a string table and a glob signature survives a
 * MemoryPack round trip, and StringTableBuilder hands out first-seen indices, reuses them, and
 * refuses new strings once its table has been taken.
 */
using System;
using Bee.BuildGraph;
using MemoryPack;
using Xunit;

namespace Tests
{
    public class BuildGraphTests
    {
        [Fact]
        public void GraphSurvivesSerializationWithItsStringTable()
        {
            var strings = new StringTableBuilder();
            var copy = new DagNode
            {
                Annotation = "CopyFiles out/a.txt",
                ActionType = ActionType.CopyFiles,
                Inputs = new[] { strings.GetIndex("in/a.txt") },
                Outputs = new[] { strings.GetIndex("out/a.txt") },
            };
            var alias = new DagNode { Annotation = "FinalProgram", Index = 1, ToBuildDependencies = new[] { 0 } };
            var data = new DagGeneralData { DagNodes = new[] { copy, alias }, StringTable = strings.GetStringTable(), GlobSignatures = new[] { new GlobSignature { Path = "gen", Recurse = true } } };

            // Serialised with MemoryPack and read back through DagGeneralData.Deserialize, so both
            // sides must agree on the format.
            var back = DagGeneralData.Deserialize(MemoryPackSerializer.Serialize(data));

            Assert.Equal(new[] { "CopyFiles out/a.txt", "FinalProgram" }, Array.ConvertAll(back.DagNodes, n => n.Annotation));
            Assert.Equal(ActionType.CopyFiles, back.DagNodes[0].ActionType);
            // A node created without an ActionType comes back with null, not a default action.
            Assert.Null(back.DagNodes[1].ActionType);
            // Outputs hold string table indices, so the path is recovered by looking it up in the
            // table.
            Assert.Equal("out/a.txt", back.StringTable[back.DagNodes[0].Outputs[0]]);
            Assert.Equal(new[] { 0 }, back.DagNodes[1].ToBuildDependencies);
            Assert.Equal(new GlobSignature { Path = "gen", Recurse = true }, back.GlobSignatures[0]);
        }

        [Fact]
        public void StringTableBuilderGivesFirstSeenIndicesAndReusesThem()
        {
            var strings = new StringTableBuilder();
            // "a" gets 0, "b" gets 1, and the second "a" reuses 0; the table lists each string
            // once, in first-seen order.
            Assert.Equal(new[] { 0, 1, 0 }, new[] { strings.GetIndex("a"), strings.GetIndex("b"), strings.GetIndex("a") });
            Assert.Equal(new[] { "a", "b" }, strings.GetStringTable());
        }

        [Fact]
        public void StringTableBuilderIsFrozenOnceTheTableIsTaken()
        {
            var strings = new StringTableBuilder();
            strings.GetIndex("a");
            var table = strings.GetStringTable();
            // Taking the table freezes the builder: a new string throws, and later calls return
            // the same table instance.
            Assert.Throws<Exception>(() => strings.GetIndex("b"));
            Assert.Same(table, strings.GetStringTable());
        }
    }
}
