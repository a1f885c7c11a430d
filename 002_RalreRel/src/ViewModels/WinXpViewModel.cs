/*
 * Turns a user's level texture and XP into display strings for an XP screen.
 */
using System;

using RalreRel.Helpers;
using RalreRel.Models;

namespace RalreRel.ViewModels
{
	public class WinXpViewModel
	{
		private OneUserInfo UserInfo;

		public WinXpViewModel(OneUserInfo parUserInfo)
		{
			this.UserInfo = parUserInfo;
		}

		public String CurrentLevelTexture
		{
			get
			{
				return this.UserInfo.level_texture;
			}
		}

		public String CurrentXpMessage
		{
			get
			{
				return String.Format(CallaDex.Localisation.CurrentXp, this.UserInfo.xp);
			}
		}

		public String NextLevelMessage
		{
			get
			{
				int awaitedXp = XpHelper.GetNbXpNeededToReachNextLevel(this.UserInfo.xp);
				// A negative count from the helper hides the next-level line by returning an empty
				// string, while zero is still shown.
				if (awaitedXp >= 0)
				{
					return String.Format(CallaDex.Localisation.NextLevelInXp, awaitedXp);
				}
				else
				{
					return String.Empty;
				}
			}
		}
	}
}
