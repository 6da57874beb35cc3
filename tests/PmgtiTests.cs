/*
 * Drives the static ProgrammingDevice against a stub whose inserted module, transmitter and tag
 * come from PMGTI_STUB_* environment variables. Every test calls Place first, which sets the
 * variables and reopens the device. Data is written and then read back to show the round trip
 * keeps each field, and device failures are checked to surface as PmgtiErrorException with their
 * code.
 */
using System;
using System.Linq;
using Draleria.TVSPro.Pmgti;
using Draleria.TVSPro.Pmgti.IRP;
using Draleria.TVSPro.Pmgti.Rfid;
using Xunit;
using IrpRelais = Draleria.TVSPro.Pmgti.IRP.Relais;
using RfidRelais = Draleria.TVSPro.Pmgti.Rfid.Relais;

namespace Draleria.TVSPro.Tests
{
    /// <summary>
    /// Runs ProgrammingDevice against the stand-in device in stubs/DRALERIA_PMG1, with a module,
    /// transmitter or tag placed on it through the stand-in's environment variables.
    /// </summary>
    public class PmgtiTests
    {
        /// <summary>
        /// A null argument removes the variable, so leaving transmitter or tag out clears what a
        /// previous test placed. Open runs after the variables are set, so the reopened device
        /// reflects them.
        /// </summary>
        private static void Place(string module, string transmitter = null, string tag = null)
        {
            Environment.SetEnvironmentVariable("PMGTI_STUB_MODULE", module);
            Environment.SetEnvironmentVariable("PMGTI_STUB_TRANSMITTER", transmitter);
            Environment.SetEnvironmentVariable("PMGTI_STUB_TAG", tag);
            ProgrammingDevice.Open(new SystemParams { ProgrammingDevice = 0, Radio = 0, Rfid = 0 });
        }

        [Fact]
        public void OpenAndGetMemoryTypeShowTheModuleInTheDevice()
        {
            Place("rfid");
            MemoryType type = ProgrammingDevice.GetMemoryType();
            Assert.True(type.Rfid);
            Assert.False(type.Radio || type.NoModule || type.VirtualNumbers);
        }

        [Fact]
        public void PasswordsAreSetAndCheckedPerModule()
        {
            Place("radio");
            // Radio passwords go through PasswordSet and PasswordCheck, RFID ones through the Rfid
            // variants; each check passes only for the value last set.
            Assert.True(ProgrammingDevice.PasswordSet(new Password("4711")));
            Assert.True(ProgrammingDevice.PasswordCheck(new Password("4711")));
            Assert.False(ProgrammingDevice.PasswordCheck(new Password("0000")));

            Place("rfid");
            Assert.True(ProgrammingDevice.RfidPasswordSet(new Password("1234")));
            Assert.True(ProgrammingDevice.RfidPasswordCheck(new Password("1234")));
            Assert.False(ProgrammingDevice.RfidPasswordCheck(new Password("4711")));
        }

        [Fact]
        public void ReceiverDataWrittenIsReadBackOverThreeBlocks()
        {
            // The module is placed with ID 4711; the receiver written claims 4712, and the
            // read-back shows 4711, so the module ID comes from the module, not from the written
            // data.
            Place("radio:4711");
            var written = new Receiver
            {
                SpeicherModulId = 4712,
                Locked = true,
                DeviceKey = "0123456789ABCDEF",
                RelaisA = new IrpRelais { Duration = 5, Mode = IrpRelais.Function.Timer },
                RelaisB = new IrpRelais { Duration = 6, IsDisabled = true },
                RelaisC = new IrpRelais { Duration = 7, Mode = IrpRelais.Function.Toggle },
                RelaisD = new IrpRelais { Duration = 8, Mode = IrpRelais.Function.OnOff },
                LastUsedTransmitter = 130,
                Mappings = Enumerable.Range(0, 130).Select(i => new ReceiverTransmitter
                {
                    SerialNo = 150000001 + i,
                    LostIndex = i % 8,
                    Key2 = new ReceiverTransmitter.RelaisAndFunction { Rel = ReceiverTransmitter.Relais.D, OnOff = ReceiverTransmitter.OnOff.On }
                }).ToArray()
            };
            // All 130 mappings go in one call with no progress object; the test name says they
            // span three blocks.
            ProgrammingDevice.WriteAllReceiverData(written, null);

            Receiver read = ProgrammingDevice.ReadAllReceiverData(null);
            Assert.Equal(4711, read.SpeicherModulId);
            Assert.True(read.Locked);
            Assert.Equal("0123456789ABCDEF", read.DeviceKey);
            Assert.Equal(new[] { 5, 6, 7, 8 }, new[] { read.RelaisA, read.RelaisB, read.RelaisC, read.RelaisD }.Select(r => r.Duration));
            Assert.Equal(IrpRelais.Function.Timer, read.RelaisA.Mode);
            Assert.True(read.RelaisB.IsDisabled);
            Assert.Equal(written.Mappings.Select(m => m.SerialNo), read.Mappings.Select(m => m.SerialNo));
            // Entry 129 has lost index 129 % 8 = 1. Its Key2 of relay D, On reads back as D, and
            // the raw struct's Tcode1D field reads 2 for it.
            Assert.Equal(1, read.Mappings[129].LostIndex);
            Assert.Equal(ReceiverTransmitter.Relais.D, read.Mappings[129].Key2.Rel);
            Assert.Equal(2, read.Mappings[129].DataAsStruct.Tcode1D);
        }

        [Fact]
        public void ReaderDataWrittenIsReadBackOverThreeBlocks()
        {
            Place("rfid");
            var written = new Reader
            {
                RelaisA = new RfidRelais { Duration = 3 },
                RelaisB = new RfidRelais { Duration = 4, IsDisabled = true },
                LastUsedTransponder = 130,
                Mappings = Enumerable.Range(0, 130).Select(i => new ReaderTransponder { SerialNo = 7000 + i, LostIndex = 999, RelaisB = true }).ToArray()
            };
            // Each transponder is written with lost index 999 and only relay B; the read-back
            // keeps 999 and leaves RelaisA false.
            ProgrammingDevice.RfidWriteAllReaderData(written, null);

            Reader read = ProgrammingDevice.RfidReadAllReceiverData(null);
            Assert.Equal(3, read.RelaisA.Duration);
            Assert.True(read.RelaisB.IsDisabled);
            Assert.Equal(written.Mappings.Select(m => m.SerialNo), read.Mappings.Select(m => m.SerialNo));
            Assert.Equal(999, read.Mappings[129].LostIndex);
            Assert.True(read.Mappings[129].RelaisB && !read.Mappings[129].RelaisA);
        }

        [Fact]
        public void TransmitterIsWrittenAndReadBack()
        {
            // The transmitter string gives serial, lost index, original serial and battery in the
            // order GetTransmitterData returns them; the writes below change only the first two,
            // so 150000100 and 80 survive.
            Place("none", "150000100,0,150000100,80");
            Assert.True(ProgrammingDevice.SetAnlagenschluesselLowPart("0123456789ABCDEF"));
            // An empty high part is accepted, while text that is not a hexadecimal key throws
            // ArgumentException.
            Assert.True(ProgrammingDevice.SetAnlagenschluesselHighPart(""));
            Assert.Throws<ArgumentException>(() => ProgrammingDevice.SetAnlagenschluesselHighPart("kein Schluessel"));
            Assert.True(ProgrammingDevice.WriteSerialNoAndLostIndex(150000200, 3));

            Assert.True(ProgrammingDevice.ReadTransmitterData());
            Transmitter t = ProgrammingDevice.GetTransmitterData();
            Assert.Equal(new uint[] { 150000200, 3, 150000100, 80 }, new[] { t.SerialNo, t.LostIndex, t.OriginalSerialNo, t.BatteryStatus });
        }

        [Fact]
        public void RfidTagIsReadAndWritten()
        {
            Place("none", null, "5000,1,4000");
            // The key parts go first, as for any transponder; there is no transmitter on the device.
            ProgrammingDevice.SetAnlagenschluesselLowPart("0123456789ABCDEF");
            // Setting the key part must leave no device error even with no transmitter present.
            Assert.False(ProgrammingDevice.GetError().IsError);
            RfidTransponder tag = ProgrammingDevice.GetRfidData();
            Assert.Equal(5000u, tag.SerialNo);
            // The write changes serial and lost index, and the read-back keeps the tag's original
            // serial 4000.
            Assert.True(ProgrammingDevice.WriteRfidSerialNoAndLostIndex(6000, 2));

            tag = ProgrammingDevice.GetRfidData();
            Assert.Equal(new[] { 6000, 2, 4000 }, new[] { (int)tag.SerialNo, tag.LostIndex, (int)tag.OriginalSerialNo });
        }

        [Fact]
        public void VirtualSerialsAreReadThenDeleted()
        {
            // "virtual:start,count" places 50 virtual serials starting at 150000001.
            Place("virtual:150000001,50");
            Assert.True(ProgrammingDevice.GetMemoryType().VirtualNumbers);
            VirtualSerial serials = ProgrammingDevice.GetVirtualSerials();
            Assert.Equal(150000001u, serials.VirtualSerialStart);
            Assert.Equal(50u, serials.Count);

            Assert.True(ProgrammingDevice.DeleteVirtualSerials());
            Assert.Equal(0u, ProgrammingDevice.GetVirtualSerials().Count);
        }

        [Fact]
        public void DeviceErrorsSurfaceAsPmgtiErrorException()
        {
            Place("radio");
            // On a radio module an RFID read fails with ERROR_READING_EEPROM, and the code arrives
            // on the PmgtiErrorException.
            var e = Assert.Throws<ProgrammingDevice.PmgtiErrorException>(() => ProgrammingDevice.RfidReadAllReceiverData(null));
            Assert.Equal(ProgrammingDevice.Errors.ERROR_READING_EEPROM, e.ErrorCode);
            // Deleting virtual serials on a radio module fails with ERROR_WRITING_EEPROM; the
            // write that follows, with an empty mappings array, must still run without throwing.
            e = Assert.Throws<ProgrammingDevice.PmgtiErrorException>(() => ProgrammingDevice.DeleteVirtualSerials());
            Assert.Equal(ProgrammingDevice.Errors.ERROR_WRITING_EEPROM, e.ErrorCode);

            // The error is still set; a write starts by resetting it.
            ProgrammingDevice.WriteAllReceiverData(new Receiver { Mappings = new ReceiverTransmitter[0] }, null);
        }
    }
}
