using UnityEngine;
using Xunit;

public class StickMapTests
{
	[Fact]
	public void DealtBoardHasNoStickSelectionWithoutAGamepad()
	{
		Play.start();
		Play.toScene("mainmenu");
		// As a saved game at the board: the menu's button continues to the map.
		Play.Game.State = GameScript.GameState.Mahjong;
		Play.press("Canvas/buttons/newgame_button");
		Play.toScene("map");
		// The first visit opens the map's instructions; closing them brings the buttons.
		MapUI map = GameObject.Find("camera").GetComponent<MapUI>();
		Play.until(() => Play.field<UIWindow>(map, "mCurrentWindow") != null, 5, "instructions");
		Play.press("Canvas/dialog_instructions_pref(Clone)/close_button");
		Play.until(() => Play.find("play_button/button").GetComponent<UnityEngine.UI.Button>().interactable, 10, "play button");
		Play.press("play_button");
		Play.toScene("mahjong");
		// Once the tiles have landed the board's instructions open.
		MahjongUI ui = GameObject.Find("camera").GetComponent<MahjongUI>();
		Play.until(() => Play.field<UIWindow>(ui, "mCurrentWindow") is InstructionsWindow, 10, "tiles dealt");
		MahjongScript mahjong = GameObject.Find("camera").GetComponent<MahjongScript>();
		Assert.All(Play.Game.Level.CurrentLayout.Tiles, t => Assert.True(t.FaceId > 0));
		Assert.Null(Play.field<StickMap>(mahjong, "StickMap").SelectedNode);
		Assert.Empty(EngineLoop.Exceptions);
	}

	static GameObject node(string name, float x, float y)
	{
		GameObject obj = new GameObject(name);
		obj.transform.position = new Vector3(x, y, 0);
		return obj;
	}

	static StickMap cross()
	{
		StickMap map = new StickMap();
		// Centre, one node each way (up the nearest), and a farther one right.
		map.initNodes(new[] { node("c", 0, 0), node("u", 0, 0.9f), node("d", 0, -2), node("l", -3, 0), node("r", 1, 0), node("rr", 2, 0), null });
		return map;
	}

	[Fact]
	public void NearestNodeIsTheClosestToThePoint()
	{
		StickMap map = cross();
		Assert.Equal("c", map.getNearest(new Vector2(0.2f, 0.1f)).Name);
		Assert.Equal("l", map.getNearest(new Vector2(-2, 0.5f)).Name);
		Assert.Null(new StickMap().getNearest(Vector2.zero));
	}

	[Fact]
	public void StickSelectsTheNearestNodeWithinItsDirection()
	{
		StickMap map = cross();
		Assert.Null(map.stickNoNeighbor(Vector2.right)); // nothing selected yet
		foreach (var (dir, name) in new[] { (Vector2.up, "u"), (Vector2.down, "d"), (Vector2.left, "l"), (Vector2.right, "r"), (new Vector2(1, 0.5f), "r") }) // "u" is nearer but 63 degrees off
		{
			map.SelectedNode = map.getNode("c");
			Assert.Equal(name, map.stickNoNeighbor(dir).Name);
			Assert.Equal(name, map.SelectedNode.Name);
		}
		// From "r" the next node right is "rr"; past it there is none and the selection stays.
		map.SelectedNode = map.getNode("r");
		Assert.Equal("rr", map.stickNoNeighbor(Vector2.right).Name);
		Assert.Null(map.stickNoNeighbor(Vector2.right));
		Assert.Equal("rr", map.SelectedNode.Name);
		// A search from a point behind the selection (the caller's wrap-around) finds the far side.
		Assert.Equal("l", map.stickNoNeighbor(new Vector2(-30, 0), Vector2.right).Name);
	}

	[Fact]
	public void SelectionIsKeptAcrossInitNodesByName()
	{
		StickMap map = cross();
		map.SelectedNode = map.getNode("u");
		map.initNodes(new[] { node("c", 0, 0), node("u", 4, 4) });
		Assert.Equal(new Vector2(4, 4), map.SelectedNode.Position);
		Assert.Equal("c", map.stickNoNeighbor(Vector2.down + Vector2.left).Name);
		map.initNodes(new[] { node("u", 0, 0) });
		Assert.Null(map.SelectedNode);
	}
}
