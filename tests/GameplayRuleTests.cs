/*
 * Checks single gameplay rules one at a time, using the helpers of GameplayTest. These cover
 * server message listeners, favours that should do nothing, lobby input the phone rejects, form
 * submit boxes and the stamp, and the keyboard player's states. Most tests either serve the
 * example's scenes and talk to them through the shared NetworkManager, or build a lone keyboard
 * player and fire collisions at it by hand. Waits use Until or EngineHost.RunFor, so every timing
 * checked is counted in simulated 0.02 s frames.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Network.Messages;
using Network.Messages;
using Network.Scripts.NetworkMessaging;
using Network.Scripts.NetworkMessaging.Messages;
using Network.Scripts.Server;
using Player;
using PlayGen.SUGAR.Contracts;
using SUGAR;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using SubmitType = FormSubmitBox.SubmitType;

public class GameplayRuleTests : GameplayTest
{
    // Message listeners.

    [Fact]
    public void ListenersAreAddedAndRemovedOnceAndUnheardMessagesAreReported()
    {
        // The phone's server-side connection id; the listeners below are keyed by it, and id + 1
        // belongs to no player.
        var id = ServeLobby().connectionId;
        var server = ServerMessageManager.Instance;
        var heard = new List<string>();
        MessageListeners.NetworkMessageCallback other = m => heard.Add("other"), mine = m => heard.Add("mine");
        // A listener for another connection must not catch the phone's message, so the server logs
        // it as unhandled, not as unknown.
        server.TryAddListener<ExitedStateMessage>(id + 1, other);
        Send(new ExitedStateMessage { ExitedState = "Lobby" });
        Until(() => Log.ToString().Contains("Ignoring unhandled message type: 1001"));
        // Adding the same callback for the same connection twice is refused, which is why the
        // message below reaches "mine" only once.
        Assert.True(server.TryAddListener<ExitedStateMessage>(id, mine));
        Assert.False(server.TryAddListener<ExitedStateMessage>(id, mine));
        Send(new ExitedStateMessage { ExitedState = "Lobby" });
        Until(() => heard.Count > 0);
        Assert.Equal(new[] { "mine" }, heard);
        // Removal also reports whether anything was removed, so the second attempt returns false.
        Assert.True(server.TryRemoveListener<ExitedStateMessage>(id, mine));
        Assert.False(server.TryRemoveListener<ExitedStateMessage>(id, mine));
        Assert.True(server.TryRemoveListener<ExitedStateMessage>(id + 1, other));
        Send(new ExitedStateMessage { ExitedState = "Lobby" });
        // With no listener left for this type on any connection, the server logs a different text
        // than the "unhandled" one above.
        Until(() => Log.ToString().Contains("Unknown message ID 1001"));
        Assert.Single(heard);

        // This callback removes itself and adds "mine" while the message is being dispatched, so
        // the dispatch must cope with the list changing under it.
        MessageListeners.NetworkMessageCallback once = null;
        once = m =>
        {
            heard.Add("once");
            server.TryRemoveListener<ExitedStateMessage>(id, once);
            server.TryAddListener<ExitedStateMessage>(id, mine);
        };
        server.TryAddListener<ExitedStateMessage>(id, once);
        server.TryAddListener<ExitedStateMessage>(id, other);
        Send(new ExitedStateMessage { ExitedState = "Lobby" });
        // Exactly three entries means "once" and "other" ran and the newly added "mine" did not
        // run for the same message.
        Until(() => heard.Count == 3);
        Send(new ExitedStateMessage { ExitedState = "Lobby" });
        Until(() => heard.Count == 5);
        // The first message must run "once" before "other"; the second runs "mine" and "other" in
        // either order, so those two are sorted before comparing.
        Assert.Equal(new[] { "once", "other", "mine", "other" }, heard.Skip(1).Take(2).Concat(heard.Skip(3).OrderBy(h => h)));
    }

    // Favours.

    [Fact]
    public void FavoursWithNoneLeftOrWithoutACountDoNothing()
    {
        // No loadout is sent, so every favour count stays at its default.
        ServeGame();
        Listen<FavourUsageMessage>();
        Listen<LoadoutMessage>();
        Send(new CallInFavourMessage { FavourType = SubmitType.Rebudget });
        Send(new CallInFavourMessage { FavourType = SubmitType.Department });
        // Sent last as a marker: waiting for any reply to it gives the two favour calls time to be
        // handled.
        Send(new EnteredStateMessage { EnteredState = "Game" });
        Until(() => Heard.Count > 0);
        // Only a LoadoutMessage comes back, so neither call was answered with a FavourUsageMessage
        // and the Rebudget box stays inactive.
        Assert.IsType<LoadoutMessage>(Assert.Single(Heard));
        Assert.False(Named<FormSubmitBox>("RebudgetA").IsActive);
        Assert.Contains("Unsupported case: Department.", Log.ToString());
    }

    [Fact]
    public void LobbyIgnoresInvalidGiftsAndTradesWithoutFavours()
    {
        Start("Client");
        ServeGamePlayers();
        Until(() => GameObject.Find("SignIn") != null);
        Do("type Name Bob");
        Do("click SignIn");
        Do("click Marketing");
        // Text that does not parse as a number is logged and nothing moves.
        Do("type GiveAmount lots");
        Do("click Give");
        Assert.Contains("Invalid favours amount: \"lots\".", Log.ToString());
        Do("type GiveAmount 10");
        Do("click Give");
        Do("click Rebudget");
        // The valid gift of 10 leaves user favours at 0 and group favours at 10, and clicking
        // Rebudget leaves its count at 0.
        Assert.Equal(new[] { "0", "10", "0" }, new[] { "UserFavours", "GroupFavours", "RebudgetCount" }.Select(t => Named<Text>(t).text));
    }

    [Fact]
    public void RefusedJoinShowsTheGroupsAgain()
    {
        // Loads the lobby directly, without Select and without signing in.
        SceneManager.LoadScene("Client/Lobby");
        EngineHost.Frame();
        ActorResponse joined = null;
        One<SUGARGroupSelector>().GetGroup(group => joined = group);
        // Nobody is signed in, so SUGAR refuses the join.
        Do("click Accounting");
        Assert.Null(joined);
        Assert.NotNull(GameObject.Find("Accounting"));
        Assert.Contains("Failed to join group: Accounting.", Log.ToString());
    }

    // Forms, boxes and the stamp.

    private static Form GameForm()
    {
        // Only the server's Game scene is loaded, with no phone, so forms and boxes are driven by
        // moving their transforms.
        SceneManager.LoadScene("Server/Game");
        EngineHost.Frame();
        return SpawnedForm("FormsA");
    }

    /// <summary>
    /// Inks the stamp on top of the pot, then places it before the form, where only its face
    /// touches the form.
    /// </summary>
    private static Stamp StampForm(Form form)
    {
        var stamp = One<Stamp>();
        // Any point one unit above the pot is enough for the stamp to touch it within one frame.
        stamp.transform.position = GameObject.Find("InkPot").transform.position + Vector3.up;
        EngineHost.Frame();
        Assert.True(stamp.IsInked);
        stamp.transform.position = form.transform.position + new Vector3(0, 0, -1.15f);
        EngineHost.Frame();
        return stamp;
    }

    /// <summary>
    /// Places the form one unit above the named box, so it falls into the box's trigger.
    /// </summary>
    private static void OnBox(Form form, string box) => form.transform.position = GameObject.Find(box).transform.position + Vector3.up;

    [Fact]
    public void UnstampedFormWaitsInTheBoxUntilStamped()
    {
        var form = GameForm();
        OnBox(form, "DepartmentA");
        // Three seconds in the box leave the budget at its starting 1, because an unstamped form
        // never submits.
        EngineHost.RunFor(3f);
        Assert.Equal(1f, FormManager.Instance.TeamABudget);
        StampForm(form);
        EngineHost.RunFor(2.1f);
        // After stamping, 2.1 s is enough for the DepartmentA submit, which adds 2: 1 + 2 = 3.
        Assert.Equal(3f, FormManager.Instance.TeamABudget);
    }

    [Fact]
    public void LeavingTheBoxStopsTheSubmitAndReenteringRestartsIt()
    {
        var form = GameForm();
        StampForm(form);
        OnBox(form, "DepartmentA");
        EngineHost.RunFor(1.5f);
        // Moving the form 2 units back on z takes it out of the box and cancels the 1.5 s already
        // counted.
        form.transform.position += new Vector3(0, 0, -2);
        EngineHost.RunFor(1f);
        OnBox(form, "DepartmentA");
        EngineHost.RunFor(1.5f);
        // Only 1.5 s have passed since re-entering, so the timer started over; the extra 0.6 s
        // brings it to 2.1 s and the budget to 3.
        Assert.Equal(1f, FormManager.Instance.TeamABudget);
        EngineHost.RunFor(0.6f);
        Assert.Equal(3f, FormManager.Instance.TeamABudget);
    }

    [Fact]
    public void InactiveBoxesIgnoreForms()
    {
        var form = GameForm();
        StampForm(form);
        OnBox(form, "RebudgetA");
        // RebudgetA starts inactive, so 2.1 s in it changes nothing.
        EngineHost.RunFor(2.1f);
        FormManager.Instance.TryActivateFormSubmit(Team.A, SubmitType.Rebudget);
        EngineHost.RunFor(2.1f);
        // Activating the box while the form already lies in it does not start a submit either:
        // both budgets stay 1 and the form keeps its stamp.
        Assert.Equal((1f, 1f), (FormManager.Instance.TeamABudget, FormManager.Instance.TeamBBudget));
        Assert.True(form.IsStamped);
    }

    [Fact]
    public void StampIsInkedByThePotAndDeInkedByOtherCollisions()
    {
        var form = GameForm();
        var stamp = StampForm(form);
        Assert.True(form.IsStamped);
        // After half a second more, touching the form has taken the ink off the stamp.
        EngineHost.RunFor(0.5f);
        Assert.False(stamp.IsInked);
        form.Reset();
        stamp.transform.position = form.transform.position + new Vector3(0, 0, -1.15f);
        EngineHost.Frame();
        // With the ink gone, pressing the stamp onto the freshly reset form leaves it unstamped.
        Assert.False(form.IsStamped);
    }

    // The player's states.

    [Fact]
    public void PlayerJumpsOnlyWhenGrounded()
    {
        var player = Player();
        // Five units up the player is in the air, so the Return key must not start a jump.
        player.transform.position = new Vector3(0, 5, 0);
        Press(KeyCode.Return);
        // A side contact with a layer-9 wall at rest is not ground and does not fell the standing
        // player.
        Touch(player, Block("Wall", 9), new Vector3(-1, 0, 0));
        var ledge = Block("Ledge", 0).GetComponent<Collider>();
        var up = new ContactPoint(player.transform.position, Vector3.up);
        // A contact with an upward normal followed by its exit leaves the player in the air again,
        // so the second press also does nothing.
        player.gameObject.SendMessage("OnCollisionEnter", new Collision(ledge, up, up));
        player.gameObject.SendMessage("OnCollisionExit", new Collision(ledge));
        Press(KeyCode.Return);
        Assert.Equal(PlayerController.State.Moving, player.CurrentState);
    }

    [Fact]
    public void PlayerFallsOverOnlyAboveTheSpeedThreshold()
    {
        var player = Player();
        var item = Item("Item", player);
        // Space picks up the item placed in reach, so the cart below can hit what is carried.
        Press(KeyCode.Space);
        EngineHost.SetAxis("Horizontal", 1);
        EngineHost.RunFor(0.3f);
        // After only 0.3 s of acceleration the player is still below the speed threshold, so the
        // wall does not fell it.
        Touch(player, Block("Wall", 9), new Vector3(-1, 0, 0));
        EngineHost.RunFor(0.4f);
        // By now the player is fast enough, but a floor hit from above and a side hit on layer 0
        // still leave it Moving.
        Touch(player, Block("Floor", 9), Vector3.up);
        Touch(player, Block("Panel", 0), new Vector3(-1, 0, 0));
        Assert.Equal(PlayerController.State.Moving, player.CurrentState);
        var cart = Block("Cart", 9);
        cart.AddComponent<Rigidbody>();
        // A hit from the side on the carried item fells the player just as a hit on its body does,
        // and it lets go of the item.
        Touch(item.transform, cart, new Vector3(-1, 0, 0));
        Assert.Equal(PlayerController.State.FallingOver, player.CurrentState);
        Assert.False(player.IsCarryingItem);
    }

    [Fact]
    public void ItemThrownAndCaughtInOneStepStaysWithTheCatcher()
    {
        var player = Player();
        var item = Item("Item", player);
        Press(KeyCode.Space);
        var catcher = Player();
        // The catcher stands 2.4 units ahead facing back, so its pickup area (1 unit in front)
        // lies over the item held 1.2 units ahead of the thrower.
        catcher.transform.position = new Vector3(0, 1, 2.4f);
        catcher.transform.rotation = Quaternion.LookRotation(new Vector3(0, 0, -1), Vector3.up);
        EngineHost.Frame();
        // Both players read the same keyboard, so one Space press makes the thrower let go and the
        // catcher pick up in the same step.
        Press(KeyCode.Space);
        EngineHost.RunFor(1f);
        Assert.True(!player.IsCarryingItem && catcher.IsCarryingItem);
        Assert.Equal(catcher.GetComponent<Rigidbody>(), item.GetComponent<FixedJoint>().connectedBody);
    }

    [Fact]
    public void FallenPlayerAwaitsMovementToGetUp()
    {
        var player = Player();
        // One second of input brings the player to full speed, fast enough for the wall to fell
        // it.
        Run("Horizontal", 1);
        Touch(player, Block("Wall", 9), new Vector3(-1, 0, 0));
        // Even after 2.5 s it stays down while the horizontal input is still held.
        EngineHost.RunFor(2.5f);
        Assert.Equal(PlayerController.State.FallingOver, player.CurrentState);
        EngineHost.SetAxis("Horizontal", 0);
        EngineHost.RunFor(1f);
        // With the input released it waits to get up, and the jump key does not get it up.
        Press(KeyCode.Return);
        Assert.Equal(PlayerController.State.AwaitingGetUp, player.CurrentState);
        EngineHost.SetAxis("Vertical", 1);
        // Fresh input on any axis, here vertical, gets it up within one frame.
        EngineHost.Frame();
        Assert.Equal(PlayerController.State.Moving, player.CurrentState);
    }
}
