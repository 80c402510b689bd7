/*
 * Shows a tutorial message through a button on its tile. The button stays disabled until any
 * signal channel turns on, then it is enabled and the message pops up once. After that the player
 * can reopen it by clicking.
 */
using CircuitCracker.UI;

namespace CircuitCracker.LevelObjects
{
	class MessageBox : LevelObject
	{
		private LevelButton button;
		private bool locked = true;
		private readonly string[] messages = {
			"Click on a tile with a green arrow to play!",
			"Use W,A,S,D or the arrow keys to move!\nPress space or shift to sneak.",
			"Press R or the reset button to restart a level.",
			"Join our discord to send us feedback,\nmake requests and discuss solutions!\nYou can find the link in the settings.",
			"A door just opened!\nCheck out what new things are now possible!",
			"Good job on getting this far :)\nClick on the trophy to complete the section!",
			"7",
			"Congratulations, you completed the demo!\nThank you for playing!\nPlease consider sending us your save-file over on our discord server."
		};


		public MessageBox(LevelTile placedOn, int id) : base(placedOn, id, Sprites.None)
		{
			button = new LevelButton(placedOn.pos, Sprites.MessageBox, null, ShowMessage);
			button.SetDisabled(true);
		}


		private void ShowMessage()
		{
			// The tile's object colour picks the message, so it must be 0 to 7 to index the eight
			// entries.
			CommonUI.ShowDialogBox(messages[placedOn.GetObjectColor()]);
		}


		public override void Destroy()
		{
			button.Destroy();
			base.Destroy();
		}


		public override void FixedUpdate()
		{
			// Nothing in this class sets locked back to true, so the automatic popup happens only
			// on the first signal.
			if (locked)
			{
				for (int i = 0; i < 4; i++)
				{
					if (placedOn.signalStrength[i] != 0)
					{
						button.SetDisabled(false);
						locked = false;
						ShowMessage();
						break;
					}
				}
			}
		}
	}
}
