namespace ReceivedKeyProcessorApp.Models;

/// <summary>
/// The 103-byte MIDS JTRS tag as the mission plan fills it field by field and writes it in this
/// order: the control tag (bytes 0-35 and its CRC at 36-37), then the extension tag (38-98 and the
/// overall CRC at 99-102). Multi-byte fields hold their bytes in wire order.
/// </summary>
public class MIDSJTRSTag
{
    public int InternalJTRSKeyId;
    public byte KeyFunction;
    public byte Classification;
    public byte Compartment;
    public byte CEAAffiliation;
    public byte[] WaveFormInstance = new byte[16];
    public byte[] KeySlotReferenceId = new byte[4];
    public int StartTime;
    public byte CryptoControlMethod;
    public byte WaveFormAffiliation;
    public byte UpdateControlMethod;
    public byte UpdateCount;
    public byte[] ControlTagCRC = new byte[2];
    public int JTRSKeyId;
    public byte DataSource;
    public byte[] ECUKekId = new byte[4];
    public byte[] ShortTitle = new byte[24];
    public byte[] Edition = new byte[6];
    public byte[] Register = new byte[5];
    public byte SegmentNumber;
    public byte[] TextField = new byte[16];
    public byte[] OverallCRC = new byte[4];
}
