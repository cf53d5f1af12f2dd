/*
 * Tracking flag for price requests: searches send Track, price lookups NoTrack.
 */
using Misalio.Core.Models;
using Misalio.Model;
using System.Text.Json.Nodes;
using Utils;

namespace Misalio;

public enum TrackModes {
	NoTrack,
	Track
}
