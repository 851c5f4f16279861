/*
 * A tutorial command that shows or, with hide, closes the tutorial tooltip panel, set up from
 * serialized fields such as message, position, voice-over and music. Execute waits for the panel
 * to exist, then builds the tooltip. When the command's callback runs decides when the tutorial
 * queue moves on.
 */
using System;
using UnityEngine;
using static JsonSerializable;

public class TooltipCommand : TutorialCommand
{
	public string message;
	public string instruction;
	public Vector2 position = new Vector2(0.5f, 0.5f);
	public bool dialog;
	public string characterName;
	public ImageRef portrait;
	public string vo;
	public string music;
	public bool hide;

	public TooltipCommand()
		: base()
	{
	}

	public override void Serialize(IStreamSerializer s)
	{
		s.Serialize("message", ref message);
		s.Serialize("instruction", ref instruction);
		s.Serialize("position", ref position);
		s.Serialize("dialog", ref dialog);
		s.Serialize("character_name", ref characterName);
		s.Serialize("portrait", ref portrait);
		s.Serialize("vo", ref vo);
		s.Serialize("music", ref music);
		s.Serialize("hide", ref hide);
	}

	// a dialog holds the queue until the player continues; a tooltip stays up while the next commands run
	public override void Execute(Action callback)
	{
		UIMgr.Instance.EnsurePanel<TutorialTooltipPanel>(delegate(TutorialTooltipPanel panel)
		{
			// Hiding closes the panel and finishes at once, ignoring every other field.
			if (hide)
			{
				panel.Close();
				callback();
				return;
			}
			TutorialTooltipPanel.Builder builder = TutorialTooltipPanel.Build()
				.Message(message)
				.Instruction(instruction)
				.Position(position)
				.PlayVO(vo)
				.PlayMusic(music);
			if (dialog)
			{
				builder.UseDialog().CharacterName(characterName).CharacterPortrait(portrait).OnContinue(callback).Show();
				return;
			}
			builder.Show();
			callback();
		});
	}

	public override string Info()
	{
		// Adds the dialog flag and message to the base description for the execution log.
		return string.Format("{0} dialog={1} message={2}", base.Info(), dialog, message);
	}
}
