/*
 * Tests of ReaderSettings, whose packed words (IdCodeFormat, VariousSettings) back the named field
 * properties: setting a field rewrites its bits in the word, marks the word changed and raises
 * PropertyChanged, while BeginUpdate silences only the events.
 */
using System.Collections.Generic;
using GarlaFen;
using Xunit;

namespace Tests
{
	public class ReaderSettingsTests
	{
		[Fact]
		public void FieldChangeUpdatesWordAndNotifies()
		{
			ReaderSettings settings = new ReaderSettings();
			List<string> changed = new List<string>();
			// Assigning the word sets a baseline, not a change, and drops the top byte: 0x7F081131
			// reads back as 0x081131.
			settings.IdCodeFormat = 0x7F081131;
			settings.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

			Assert.Equal(0x081131, settings.IdCodeFormat);
			Assert.Equal(InitialCharacterValues.init_L, settings.InitialCharacter);
			Assert.Equal(RecordDelimiterCharacterValues.Comma, settings.RecordDelimiterCharacter);
			Assert.Equal(TagTypeIdentifierValues.TIRIS, settings.TagTypeIdentifier);
			Assert.Equal(SendDuplicatesNew.Send_Repeats, settings.SendDuplicatesNew);
			Assert.True(settings.CountryCodeIsNumeric && settings.TimeStamp && !settings.LeadingZero);
			Assert.False(settings.IdCodeFormat_HasChanged);

			settings.RecordDelimiterCharacter = RecordDelimiterCharacterValues.Semicolon;
			// The repeated assignment writes the same bits, so only one event is recorded; the
			// word moves from 0x081131 to 0x081129.
			settings.RecordDelimiterCharacter = RecordDelimiterCharacterValues.Semicolon;

			Assert.Equal(0x081129, settings.IdCodeFormat);
			Assert.True(settings.IdCodeFormat_HasChanged);
			Assert.Equal(new[] { "RecordDelimiterCharacter" }, changed);
			settings.BluetoothPairingID = "";
			Assert.False(settings.BluetoothPairingID_HasChanged);
		}

		[Fact]
		public void BeginUpdateSilencesButStillTracksChange()
		{
			ReaderSettings settings = new ReaderSettings();
			int events = 0;
			settings.VariousSettings = 0x45;
			settings.PropertyChanged += (s, e) => events++;

			Assert.True(settings.PowerOnReading && settings.BluetoothOn && settings.BluetoothMasterMode);
			Assert.False(settings.BluetoothPairing || settings.ContinuousReading);

			settings.BeginUpdate();
			settings.BluetoothPairing = true;

			// Pairing adds bit 0x80 to 0x45, giving 0xC5.
			Assert.Equal(0xC5, settings.VariousSettings);
			Assert.True(settings.VariousSettings_HasChanged);
			Assert.Equal(0, events);
			settings.EndUpdate();
			settings.BluetoothOn = false;
			// EndUpdate itself raises nothing; the one event comes from BluetoothOn.
			Assert.Equal(1, events);
		}
	}
}
