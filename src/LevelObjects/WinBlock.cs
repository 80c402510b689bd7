/*
 * Goal block that adds to the shared score while powered. Once completed is set, it latches its
 * tile as a signal source and enables a button that calls CheckWin(true). The constructor and
 * Destroy keep nWinBlocks and maxScore matched to the number of blocks.
 */
using Microsoft.Xna.Framework;

namespace CircuitCracker.LevelObjects
{
	class WinBlock : LevelObject
	{
		private LevelButton button;
		private bool active;


		public WinBlock(LevelTile placedOn, int id) : base(placedOn, id, Sprites.None)
		{
			button = new LevelButton(placedOn.pos, Sprites.WinblockInactive, null, () => {
				CheckWin(true);
			});

			button.SetDisabled(true);
			nWinBlocks++;
			maxScore++;
		}


		public override void Destroy()
		{
			if (active)
			{
				score--;
				active = false;
			}

			maxScore--;
			nWinBlocks--;
			placedOn.source = false;
			button.Destroy();
			base.Destroy();
		}

		public override void Reset()
		{
			completed = false;
			placedOn.source = false;
			button.SetDisabled(true);
			button.SetSpriteRect(Sprites.WinblockInactive);
		}

		public override void FixedUpdate()
		{
			// Once latched as a source, the block ignores its inputs and stays lit.
			if (placedOn.source)
				return;

			for (int i = 0; i < 4; i++)
			{
				if (placedOn.signalStrength[i] != 0)
				{
					if (!active)
					{
						// Score rises only on the first powered tick, not on every tick.
						score++;
						active = true;
						CheckWin(false);
					}

					if (completed)
					{
						placedOn.source = true;
						button.SetDisabled(false);
						button.SetSpriteRect(Sprites.WinblockActive);
					}
					return;
				}
			}

			if (active)
			{
				score--;
				active = false;
			}
		}
	}
}
