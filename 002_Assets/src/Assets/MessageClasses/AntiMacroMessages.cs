/*
 * Fetches an anti-macro question through one of two GET paths and posts the player's chosen answer
 * as answer_index, so index 2 is sent as "2".
 */
using UnityEngine;

public static class AntiMacroMessages
{
	public static void FetchQuestion(NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Get("macro_detective/fetch_anti_macro_question", success, error);
	}

	public static void FetchQuestionIfPlayedTooLong(NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Get("macro_detective/fetch_anti_macro_question_if_played_too_long", success, error);
	}

	public static void Answer(int answerIndex, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Post("macro_detective/answer_anti_macro_question", success, error,
			"answer_index", answerIndex.ToString());
	}
}
