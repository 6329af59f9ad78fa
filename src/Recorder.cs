/*
 * Records live note presses as timed notes spread over channels that each hold one sounding note
 * at a time, then renders them as assembler data text. NoteOn fixes the time origin on its first
 * call and places the note in the first idle channel, adding a channel when all are busy. NoteOff
 * closes the matching latest note. GetString writes the channel count, an offset table and one
 * DELAY/TONE list per channel.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace SequencerDemo
{
	class Recorder
	{
		const long viertel = 2500000;
		const long mv = 16;

		List<Channel> channels;
		long start;

		public Recorder()
		{
			channels = new List<Channel>();
			start = -1;
		}

		public void NoteOn(int note)
		{
			// The -1 marker makes every timestamp relative to the first NoteOn.
			if(start == -1)
				start = DateTime.Now.Ticks;
			long time = DateTime.Now.Ticks - start;

			// The first channel not already playing takes the note.
			foreach(var channel in channels)
				if(channel.AddNote(note, time))
					return;

			channels.Add(new Channel());
			if(!channels[channels.Count-1].AddNote(note, time))
				throw new Exception("Internal Error!");
		}

		public void NoteOff(int note)
		{
			long time = DateTime.Now.Ticks - start;
			foreach(var channel in channels)
				if(channel.NoteOff(note, time))
					break;

		}

		internal string GetString()
		{
		    string result = "MIDI:\r\n" +
		                    ".dw " + channels.Count + "\r\n";

		    for (int i = 0; i < channels.Count; i++)
		        result += ".dw (S" + i + " - SMIDI)*2\r\n";
		    result += "SMIDI:\r\n";

		    for (int i = 0; i < channels.Count; i++)
			{
				result += "S"+i+":\r\n.db ";
				
			    // Time tracks the quantized position rather than the raw timestamps, so rounding
			    // errors do not accumulate.
			    long time = 0;
                int num_deb = 0;
			    foreach (var note in channels[i].notes)
			    {
			        // Ticks scale by 16*20/2500000, so 2500000 ticks give 320 steps, which Delay
			        // writes as "DELAY, 0, " (256) plus "DELAY, 64, ".
			        int delay = (int) ((note.starttime - time)*mv * 20 / viertel);
			        time += delay * viertel / 20 / mv;
			        result += Delay(delay);
                    delay = (int)((note.endtime - note.starttime) * mv * 20 / viertel);
                    time += delay * viertel / 20 / mv;
			        // Each full 256-step chunk is written with a length of 0, and any remainder is
			        // written as its own entry.
			        for (; delay >= 256; delay -= 256)
			        {
			            result += "TONE, " + note.note + ", 0, ";
                        num_deb++;
			        }
			        if (delay != 0)
			        {
			            result += "TONE, " + note.note + ", " + delay + ", ";
			            num_deb++;
			        }
			        // After more than ten entries, at an even count, the trailing ", " is dropped
			        // and a new .db line begins.
			        if (num_deb > 10 && num_deb % 2 == 0)
			        {
			            result = result.Remove(result.Length - 2) + "\r\n.db ";
			            num_deb = 0;
			        }
			    }
				result += "END\r\n";
			}

			return result;
		}

		private string Delay(int delay)
		{
			string result = "";
            if (delay == 0)
                return result;

			for (; delay >= 256; delay -= 256)
				result += "DELAY, 0, ";

			if (delay != 0)
				result += "DELAY, " + delay + ", ";

			return result;
		}
	}

	class Channel
	{
		bool playing = false;
		public List<Note> notes;
		public Channel()
		{
			notes = new List<Note>();
		}
		public bool AddNote(int note, long time)
		{
			if(!playing)
			{
				notes.Add(new Note(time, (byte)note));
				playing = true;
				return true;
			}
			return false;
		}
		public bool NoteOff(int note, long time)
		{
			// Only the channel's most recent note can be closed, and only when its pitch matches.
			if (notes[notes.Count - 1].note == note)
			{
				notes[notes.Count-1] = new Note(notes[notes.Count - 1], time);
				playing = false;
				return true;
			}
			return false;
		}
	}
	struct Note
	{
		public long starttime, endtime;
		public byte note;

		public Note(long starttime, byte note)
		{
			this.starttime = starttime;
			this.note = note;
			this.endtime = 0;
		}

		public Note(Note n, long endtime)
		{
			this.starttime = n.starttime;
			this.note = n.note;
			this.endtime = endtime;
		}
	}
}
