/*
 * Declares a shuttle test class whose setup, tests and teardown each yield null once and return,
 * with no steps or assertions.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TrilleonAutomation;
using I2.Loc;
using Scm.ServerChannel;

namespace TrilleonAutomation
{
	/// <summary>
	/// The three tests in the ShuttleTest category therefore finish without touching game state.
	/// </summary>
	[AutomationClass]
	public class ShuttleTests : MonoBehaviour 
	{
		[SetUpClass]
		public IEnumerator SetUpClass()
		{
            yield return null;
		}
		
		[SetUp]
		public IEnumerator SetUp()
		{
            yield return null;
		}

        #region "Shuttle Features"

        [Automation("ShuttleTest")]
        public IEnumerator ShuttleTest_StartShuttle()
		{

            yield return null;
		}

        [Automation("ShuttleTest")]
        public IEnumerator ShuttleTest_EndShuttle()
		{

            yield return null;
		}

        [Automation("ShuttleTest")]
        public IEnumerator ShuttleTest_FactionUI()
		{

            yield return null;
		}
        #endregion

        /// <summary>
        /// Teardown, like class teardown, only yields once and performs no cleanup.
        /// </summary>
        [TearDown]
        public IEnumerator TearDown()
		{

            yield return null;
		}
			
		
		[TearDownClass]
		public IEnumerator TearDownClass()
		{
            yield return null;
		}

    }
}
