/*
 * Type codes from metadata block headers that select how the value bytes are read.
 */
namespace PpfParser;

enum PpfDataType
{
    Int32 = 0x03,
    Single = 0x04,
    Double = 0x05,
    String = 0x08,
    Int8 = 0x11,
}
