/*
 * Tests core pieces alone: ByteArray round trips, parsing under a comma-decimal culture, a nested
 * array cut short, a command run by CmdManager over frames, and XCurveParam time wrapping.
 */
using Database;
using UnityEngine;
using Xft;
using Xunit;

public class CoreTests
{
    [Fact]
    public void ByteArrayReadsBackWhatWasWritten()
    {
        var inner = new ByteArray(16);
        inner.Write("内层");

        var b = new ByteArray(512);
        b.Write(-1234567);
        b.Write(134217727);
        b.Write(3.141f);
        b.Write(123456789012345L);
        b.Write("你好 world");
        b.WriteAsInt("42");
        b.WriteAsFloat("-1.5");
        b.WriteAsVector3("[1,2.5,-3]");
        // An empty string must read back as the zero vector.
        b.WriteAsVector3("");
        b.WriteAsIntArray("[1,-2,3]");
        b.WriteAsIntArray("");
        b.WriteAsFloatArray("{0.5,2}");
        b.WriteAsStringArray("[a,bc]");
        b.WriteAsFloatArray2d("[1,2],[3]");
        b.WriteAsIntArray2d("[1],[2,3]");
        // Reading the nested array back must leave position at length, so every written byte is
        // consumed.
        b.Write(inner);

        b.position = 0;
        Assert.Equal(-1234567, b.Read_int());
        Assert.Equal(134217727, b.Read_int());
        Assert.Equal(3.141f, b.Read_float(), 3);
        Assert.Equal(123456789012345L, b.Read_long());
        Assert.Equal("你好 world", b.Read_string());
        Assert.Equal(42, b.Read_int());
        Assert.Equal(-1.5f, b.Read_float(), 3);
        Assert.Equal(new Vector3(1, 2.5f, -3), b.Read_vector3());
        Assert.Equal(Vector3.zero, b.Read_vector3());
        Assert.Equal(new[] { 1, -2, 3 }, b.Read_int_array());
        Assert.Empty(b.Read_int_array());
        Assert.Equal(new[] { 0.5f, 2f }, b.Read_float_array(), (x, y) => System.Math.Abs(x - y) < 1e-4f);
        Assert.Equal(new[] { "a", "bc" }, b.Read_string_array());
        var f2 = b.Read_float_array_2d();
        Assert.Equal(2f, f2[0][1], 3);
        Assert.Equal(3f, f2[1][0], 3);
        var i2 = b.Read_int_array_2d();
        Assert.Equal(new[] { 1 }, i2[0]);
        Assert.Equal(new[] { 2, 3 }, i2[1]);
        var copy = b.ReadByteArray();
        Assert.Equal(b.length, b.position);
        Assert.Equal("内层", copy.Read_string());
    }

    [Fact]
    public void ByteArrayReadsDotDecimalsUnderACommaLocale()
    {
        var b = new ByteArray(64);
        // The writes run under a comma-decimal culture and the reads after it, so the dot-decimal
        // text must parse the same either way.
        GameRun.CommaDecimals(() =>
        {
            b.WriteAsFloat("-1.5");
            b.WriteAsVector3("[1,2.5,-3]");
            b.WriteAsFloatArray("{0.5,2}");
        });
        b.position = 0;
        Assert.Equal(-1.5f, b.Read_float(), 3);
        Assert.Equal(new Vector3(1, 2.5f, -3), b.Read_vector3());
        Assert.Equal(new[] { 0.5f, 2f }, b.Read_float_array(), (x, y) => System.Math.Abs(x - y) < 1e-4f);
    }

    [Fact]
    public void ReadByteArrayPastTheEndGivesNull()
    {
        var b = new ByteArray(8);
        // One byte follows the int 100; the test expects null when the data ends early.
        b.Write(100);
        b.Write((byte)1);
        b.position = 0;
        Assert.Null(b.ReadByteArray());
    }

    class RecordCmd : BaseCmd
    {
        public int count;
        public float delta;
        public override void Execute(float delta) { count++; this.delta = delta; }
    }

    [Fact]
    public void ClientProxyRunsAnAddedCommandOnceWithTheClampedDelta()
    {
        GameRun.Boot();
        var cmd = new RecordCmd();
        CmdManager.Instance.AddCmd(cmd);
        // Two frames of 0.05 s, yet one run is expected, with a delta of 0.033 rather than 0.05.
        Engine.Frame(0.05f);
        Engine.Frame(0.05f);
        Assert.Equal(1, cmd.count);
        Assert.Equal(0.033f, cmd.delta);
    }

    [Fact]
    public void CurveParamWrapsPastItsTimeLength()
    {
        var c = new XCurveParam { TimeLen = 2, MaxValue = 10 };
        // With TimeLen 2 and MaxValue 10, halfway gives 5 and any time past the end stays at 10
        // before WrapType is set.
        Assert.Equal(5f, c.Evaluate(1), 3);
        Assert.Equal(1.5625f, c.Evaluate(0.5f), 3);
        Assert.Equal(10f, c.Evaluate(7), 3);
        c.WrapType = WRAP_TYPE.LOOP;
        // Looping, 4.5 is 0.5 past the second full length of 2, so it matches Evaluate(0.5).
        Assert.Equal(1.5625f, c.Evaluate(4.5f), 3);
        c.WrapType = WRAP_TYPE.PINGPONG;
        // Ping-pong mirrors at the end, so 2.5 reads as 1.5, and a round trip of 4 makes 4.5 read
        // as 0.5.
        Assert.Equal(c.Evaluate(1.5f), c.Evaluate(2.5f), 3);
        Assert.Equal(1.5625f, c.Evaluate(4.5f), 3);
    }
}
