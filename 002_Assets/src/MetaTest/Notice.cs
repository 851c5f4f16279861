/*
 * Attribute for a class or method, at most one per target, that stores one message prefixed with
 * *NOTICE* or, for any other NoticeType, *TEST INCOMPLETE*.
 */
using System.Collections.Generic;
using System;

namespace TrilleonAutomation
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false)]
	public class Notice : Attribute
	{
		public List<string> Notices = new List<string>();
		public Notice(string Notice, NoticeType NoticeType = NoticeType.Notice)
		{
			Notices.Add(string.Format("*{0}* {1}", NoticeType == NoticeType.Notice ? "NOTICE" : "TEST INCOMPLETE", Notice));
		}
	}
}
