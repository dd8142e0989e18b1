/*
 * Named string constants for the game's achievements, events and distance leaderboard. Because
 * they are const, each value is copied into the code that references it, so changing one means
 * rebuilding that code.
 */
using UnityEngine;

public static class GPGSIds
{
	public const string achievement_unlock_2_characters = "ACHIEVEMENT_UNLOCK_2_CHARACTERS_ID";
	public const string achievement_reach_250m = "ACHIEVEMENT_REACH_250M_ID";
	public const string achievement_reach_1000m = "ACHIEVEMENT_REACH_1000M_ID";
	public const string event_balloons_popped = "EVENT_BALLOONS_POPPED_ID";
	public const string achievement_collect_1000_candy = "ACHIEVEMENT_COLLECT_1000_CANDY_ID";
	public const string event_candy_collected = "EVENT_CANDY_COLLECTED_ID";
	public const string achievement_collect_10000_candy = "ACHIEVEMENT_COLLECT_10000_CANDY_ID";
	public const string achievement_reach_500m = "ACHIEVEMENT_REACH_500M_ID";
	public const string leaderboard_distance = "LEADERBOARD_DISTANCE_ID";
	public const string achievement_pop_10_balloons = "ACHIEVEMENT_POP_10_BALLOONS_ID";
	public const string achievement_bounce_100_kids = "ACHIEVEMENT_BOUNCE_100_KIDS_ID";
}
