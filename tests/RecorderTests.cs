/*
 * Checks the Recorder's assembler listing by playing timed notes with Thread.Sleep and matching
 * GetString against regular expressions, so durations are only checked by shape or range.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace SequencerDemo
{
	public class RecorderTests
	{
		static void Play(Recorder recorder, int note, int milliseconds)
		{
			recorder.NoteOn(note);
			Thread.Sleep(milliseconds);
			recorder.NoteOff(note);
		}

		[Fact]
		public void HeldNotesGetOwnVoicesAndALaterNoteTheFirstSilentOne()
		{
			var recorder = new Recorder();
			recorder.NoteOn(60);
			recorder.NoteOn(64);
			Thread.Sleep(10);
			recorder.NoteOff(60);
			recorder.NoteOff(64);
			Thread.Sleep(10);
			// Both earlier voices are silent now, so note 67 goes into S0 after a DELAY, while S1
			// may begin with a DELAY because 64 started a moment after 60.
			Play(recorder, 67, 10);

			Assert.Matches(@"^MIDI:\r\n\.dw 2\r\n\.dw \(S0 - SMIDI\)\*2\r\n\.dw \(S1 - SMIDI\)\*2\r\nSMIDI:\r\n"
				+ @"S0:\r\n\.db TONE, 60, \d+, DELAY, \d+, TONE, 67, \d+, END\r\n"
				+ @"S1:\r\n\.db (DELAY, \d+, )?TONE, 64, \d+, END\r\n$", recorder.GetString());
		}

		[Fact]
		public void LongNotesAndPausesAreWrittenAsZeroBlocksAndARemainder()
		{
			var recorder = new Recorder();
			Play(recorder, 60, 250);
			Thread.Sleep(250);
			Play(recorder, 62, 10);

			var match = Regex.Match(recorder.GetString(),
				@"\.db (TONE, 60, 0, )+TONE, 60, (\d+), (DELAY, 0, )+DELAY, (\d+), TONE, 62, \d+, END");
			Assert.True(match.Success);
			// Durations above one block are written as zero entries followed by a remainder from 1
			// to 256.
			Assert.InRange(int.Parse(match.Groups[2].Value), 1, 256);
			Assert.InRange(int.Parse(match.Groups[4].Value), 1, 256);
		}

		[Fact]
		public void ExactMultiplesOf256UnitsAreWrittenAsZeroBlocksOnly()
		{
			// 2000000 ticks are 256 units. No timer hits that exactly, so the voice is filled by hand.
			var channel = new Channel();
			channel.AddNote(60, 0);
			channel.NoteOff(60, 2000000);
			channel.AddNote(62, 4000000);
			channel.NoteOff(62, 8000000);
			var recorder = new Recorder();
			// Puts the hand-filled channel into the recorder's private channels list through
			// reflection.
			var channels = (List<Channel>)typeof(Recorder).GetField("channels", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(recorder);
			channels.Add(channel);

			// Note 60 lasts 256 units and the pause as well, giving one zero each; note 62 lasts
			// 512 units, giving two zeros and no remainder.
			Assert.Contains("S0:\r\n.db TONE, 60, 0, DELAY, 0, TONE, 62, 0, TONE, 62, 0, END\r\n", recorder.GetString());
		}

		[Fact]
		public void DbLineBreaksAfterTwelveEntriesWithoutTrailingComma()
		{
			var recorder = new Recorder();
			for(int i = 0; i < 12; i++)
				Play(recorder, 60 + i, 5);

			string listing = recorder.GetString();
			Assert.Matches(@"S0:\r\n\.db (TONE, \d+, \d+, (DELAY, \d+, )?){11}TONE, 71, \d+\r\n\.db END\r\n", listing);
		}
	}
}
