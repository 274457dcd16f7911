/*
 * Checks the unit scaling and flag handling of the parameter wrappers: ParametersRawWrapper turns
 * raw integer fields into floats and separates a command's executed bit, and
 * ParametersDelayedWrapper shifts gate positions by the probe delay both when reading and when
 * writing.
 */
using A1207Packet;
using Xunit;

namespace A1207.Tests
{
    public class ParametersWrapperTests
    {
        [Fact]
        public void ResultAndDelaysAreScaled()
        {
            var wrapper = new ParametersRawWrapper
            {
                Wrappie = new BT_Parameters { ResultHigh_samples = 123, ResultLow_samples = 4500, PepType = 1, PepDelay_samples = 2050, VDelay41 = 1234 }
            };

            // 123 whole samples plus 4500 ten-thousandths gives 123.45.
            Assert.Equal(123.45f, wrapper.Result_samples, 3);
            // The delay is stored in hundredths: 2050 becomes 20.5, and VDelay41 1234 becomes
            // 12.34.
            Assert.Equal(20.5f, wrapper.PepDelay_samples, 3);
            Assert.Equal(12.34f, wrapper.VDelay41, 3);

            wrapper.Wrappie.PepType = 2;
            // PepType 2 gives the same delay scaling as type 1.
            Assert.Equal(20.5f, wrapper.PepDelay_samples, 3);
        }

        [Fact]
        public void CommandExecutedBitIsKeptApartFromTheCommand()
        {
            var wrapper = new ParametersRawWrapper { Wrappie = new BT_Parameters { CommandType = 0x8005 } };

            // The top bit 0x8000 marks the command as executed, and the low part is the command
            // number 5.
            Assert.True(wrapper.IsCommandExecuted);
            Assert.Equal(5, wrapper.CommandType);

            wrapper.CommandType = 0x8006;

            // Setting a command clears the executed state, marks it as pushed and stores the bare
            // number 6.
            Assert.False(wrapper.IsCommandExecuted);
            Assert.True(wrapper.HasCommandPushed);
            Assert.Equal(6, wrapper.Wrappie.CommandType);
        }

        [Fact]
        public void DelayedWrapperShiftsPositionsByTheRoundedProbeDelay()
        {
            var wrapper = new ParametersDelayedWrapper
            {
                Wrappie = new BT_Parameters { PepType = 1, PepDelay_samples = 2040, StartFirstGate_samples = 300 }
            };

            // 2040 hundredths is 20.4 samples, rounded to 20, so 300 reads as 280.
            Assert.Equal(280, wrapper.StartFirstGate_samples);

            wrapper.EndFirstGate_samples = 100;

            // Writing adds the same 20 back: 100 is stored as 120.
            Assert.Equal(120, wrapper.Wrappie.EndFirstGate_samples);
        }
    }
}
