/*
 * Turns keyboard letters into a one-octave piano: each key's position in keys is added to MIDI
 * note 60 and sent to the Recorder, whose listing the button shows.
 */
using System;
using System.Windows.Forms;

namespace SequencerDemo
{
	class MainForm : Form
	{
		// Piano keys from C4 (MIDI note 60) up to C5, every semitone.
		const string keys = "AWSEDFTGYHUJK";

		Recorder recorder = new Recorder();
		/// <summary>
		/// One flag per key, set on KeyDown and cleared on KeyUp, so auto-repeated KeyDown events
		/// record only one NoteOn.
		/// </summary>
		bool[] held = new bool[keys.Length];
		TextBox listing = new TextBox();

		[STAThread]
		static void Main()
		{
			Application.Run(new MainForm());
		}

		public MainForm()
		{
			Text = "SequencerDemo";
			// Lets the form see keys even while the text box or button has focus.
			KeyPreview = true;
			listing.Multiline = true;
			listing.ReadOnly = true;
			listing.ScrollBars = ScrollBars.Vertical;
			listing.Dock = DockStyle.Fill;
			var button = new Button();
			button.Text = "Listing";
			button.Dock = DockStyle.Bottom;
			button.Click += (sender, e) => listing.Text = recorder.GetString();
			Controls.Add(listing);
			Controls.Add(button);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			int i = keys.IndexOf((char)e.KeyCode);
			if(i >= 0 && !held[i])
			{
				held[i] = true;
				recorder.NoteOn(60 + i);
			}
			base.OnKeyDown(e);
		}

		protected override void OnKeyUp(KeyEventArgs e)
		{
			int i = keys.IndexOf((char)e.KeyCode);
			if(i >= 0)
			{
				held[i] = false;
				recorder.NoteOff(60 + i);
			}
			base.OnKeyUp(e);
		}
	}
}
