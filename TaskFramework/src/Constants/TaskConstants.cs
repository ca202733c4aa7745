/*
 * Holds the subtask limit per task and the three keys under which a task's input, output and error
 * contexts are stored.
 */
using System;

namespace TaskFramework.Constants
{
	public class TaskConstants
	{
        /// <summary>
        /// Sizes a new task's dependency matrix and caps each task's subtasks; 50 indices also fit
        /// in the 64-bit taskBitMap.
        /// </summary>
        public static int MAX_NUMBER_OF_SUBTASKS = 50;
        public static String INPUT_CONTEXT = "InputContext";
        public static String OUTPUT_CONTEXT = "OutputContext";
        public static String ERROR_CONTEXT = "ErrorContext";

        public TaskConstants()
		{
		}
	}
}
