/*
 * Memberless Unity PropertyAttribute for marking fields for custom drawers.
 */
using UnityEngine;

public class DictionaryAttribute : PropertyAttribute {}
