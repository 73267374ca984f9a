/*
 * Drives GameStateMainGame frame by frame through Harness.Run and checks ship control, firing,
 * energy bombs, tokens, death and respawn, game over with the highscore, mouse aiming, the pushing
 * apart of stacked objects, and the wanderer and worm enemies. Each test takes a new game from
 * NewGame, whose fixed seed makes spawns repeat, and uses the GameServices it hands out to place
 * objects and read pools, session and level. Drawing is checked by picking lines of an exact
 * colour out of GameRenderOutput. The helpers KillShip and ShootDown loop over frames with a cap,
 * so a game that never reaches the goal fails the test rather than hanging it.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;
using static Argon.Tests.Harness;

namespace Argon.Tests {
    /// <summary>
    /// The ship and the enemies, run through GameStateMainGame.
    /// </summary>
    public class GameTests {

        /// <summary>
        /// Matched with == on Vector4, so each value must equal the game's colour exactly; red is
        /// the plasma at the start, green only after the floor energy under the ship has been
        /// raised.
        /// </summary>
        static readonly Vector4 RedPlasma = new Vector4( 2, 0.3f, 0.1f, 1 );
        static readonly Vector4 GreenPlasma = new Vector4( 0.3f, 2.0f, 0.1f, 1 );
        static readonly Vector4 WormBody = new Vector4( 0.3f, 1.2f, 0.9f, 1f );

        /// <summary>
        /// Run clears the output before every frame, so these are the lines of the last frame only.
        /// </summary>
        static List<Line> LinesOf( GameRenderOutput output, Vector4 color ) {
            return output.render_lines.FindAll( l => l.color == color );
        }

        /// <summary>
        /// Keeps an enemy on the ship until it has killed it.
        /// </summary>
        static void KillShip( GameStateMainGame game, GameServices services ) {
            // Putting the wanderer back on the ship each frame keeps them touching however either
            // moves; the 200-frame cap stops the loop if the ship never dies, and the assert then
            // fails.
            GameObjectWanderer wanderer = services.pool_wanderer.New( services.player.Pos );
            for (int i = 0; i < 200 && services.player.IsAlive; i++) {
                wanderer.Pos = services.player.Pos;
                Run( game, Input() );
            }
            Assert.False( services.player.IsAlive );
        }

        [Fact]
        public void ShipMovesWithTheStick() {
            GameServices services;
            GameStateMainGame game = NewGame( out services );
            GameStateInput input = Input();
            // Full right on the left stick for 30 frames, half a second; the exact Y check shows a
            // purely sideways stick adds no vertical drift.
            input.ctrl_ls = new Vector2( 1, 0 );
            Run( game, input, 30 );
            Assert.InRange( services.player.Pos.X, 100f, 150f );
            Assert.Equal( 0f, services.player.Pos.Y, 3 );
        }

        [Fact]
        public void ShipFiresAndItsPlasmaRisesWithFloorEnergy() {
            GameServices services;
            GameStateMainGame game = NewGame( out services );
            GameStateInput input = Input();
            // Aiming the right stick fires; ten frames leave time for at least one shot to be in
            // the bullet pool.
            input.ctrl_rs = new Vector2( 0, -1 );
            GameRenderOutput output = new GameRenderOutput();

            Run( game, input, 10, output );
            Assert.True( services.pool_bullets.ActiveCount > 0 );
            Assert.NotEmpty( LinesOf( output, RedPlasma ) );
            Assert.Empty( LinesOf( output, GreenPlasma ) );

            // A full cell of energy right under the ship is one step of weapon energy.
            services.level.NotifyDeath( services.player.Pos, 75f );
            // The output object is reused, but since Run clears it each frame, the green check
            // below only sees the last of these ten frames.
            services.level.NotifyDeath( services.player.Pos, 75f );
            Run( game, input, 10, output );
            Assert.NotEmpty( LinesOf( output, GreenPlasma ) );
        }

        [Fact]
        public void BombOnlyFromTheEnergyThreshold() {
            GameServices services;
            GameStateMainGame game = NewGame( out services );
            GameStateInput use = Input();
            use.use_energy = true;

            // One plain frame after the deposit lets the ship take it into session.energy, which
            // must then sit above zero and below the threshold.
            services.level.NotifyDeath( services.player.Pos, 75f );
            Run( game, Input() );
            Assert.True( services.session.energy > 0f && services.session.energy < GameLevel.PlayerEnergyThreshold );
            // Input() leaves the right stick at zero, so no normal shots are fired and the bullet
            // pool counts only a bomb; below the threshold nothing is launched.
            Run( game, use );
            Assert.Equal( 0, services.pool_bullets.ActiveCount );

            // A further 300 lifts the total to at least the threshold.
            services.level.NotifyDeath( services.player.Pos, 300f );
            Run( game, Input() );
            Assert.True( services.session.energy >= GameLevel.PlayerEnergyThreshold );
            Run( game, use );
            // The one active bullet is the bomb, since nothing else was fired.
            Assert.Equal( 1, services.pool_bullets.ActiveCount );
            GameRenderOutput output = new GameRenderOutput();
            Run( game, Input(), 1, output );
            Assert.Equal( 60, output.render_lines.FindAll( l => l.additive && l.thickness == 15f ).Count );
        }

        [Fact]
        public void ShipCollectsTokens() {
            GameServices services;
            GameStateMainGame game = NewGame( out services );
            // Two tokens on the ship; three frames are enough for both to be taken, which empties
            // the token pool and lifts the multiplier past 1.009.
            services.SpawnToken( services.player.Pos );
            services.SpawnToken( services.player.Pos );
            Run( game, Input(), 3 );
            Assert.Equal( 0, services.pool_tokens.ActiveCount );
            Assert.True( services.session.multiplier > 1.009f );
        }

        [Fact]
        public void ShipDiesLosesALifeAndComesBack() {
            GameServices services;
            GameStateMainGame game = NewGame( out services );
            KillShip( game, services );
            // Losing the ship costs one life, leaving 2.
            Assert.Equal( 2, services.session.lives );

            // Still dead after 60 frames but alive after 130, so the respawn comes between one
            // second and about 2.2 seconds after death, and costs no further life.
            Run( game, Input(), 60 );
            Assert.False( services.player.IsAlive );
            Run( game, Input(), 70 );
            Assert.True( services.player.IsAlive );
            Assert.Equal( 2, services.session.lives );
        }

        [Fact]
        public void GameOverGoesToTheMenuAndKeepsTheBestScore() {
            // The temporary folder keeps the test off the real highscore file; the first Update
            // reads it, and a missing file counts as a score of zero.
            Harness.TemporaryDataFolder();
            GameMain.s_highscore = new Highscore();
            GameMain.s_highscore.Update();

            GameServices services;
            GameStateMainGame game = NewGame( out services );
            services.session.AddScore( 1234 );
            // With one life left, the single death in KillShip ends the game.
            services.session.lives = 1;
            KillShip( game, services );
            Assert.Equal( 0, services.session.lives );

            // Run returns null while no handover happens, so the game stays for 3 seconds and
            // reaches the main menu within the next 2.
            Assert.Null( Run( game, Input(), 3 * 60 ) );
            Assert.IsType<GameStateMainMenu>( Run( game, Input(), 2 * 60 ) );

            // The main thread writes it; the next run reads it back.
            GameMain.s_highscore.Update();
            // A new Highscore reading the same folder stands in for the next launch of the game.
            Highscore next_run = new Highscore();
            next_run.Update();
            Assert.Equal( 1234, next_run.Score );
        }

        [Fact]
        public void MouseAimsFromTheShipOnScreen() {
            GameStateInput input = Input();
            // D held gives the left stick (1,0); with the button up the right stick stays zero
            // even though the mouse is away from the ship.
            input.SetMouseKBControls( new KeyboardState( Keys.D ), new Vector2( 400, 500 ), false, new Vector2( 400, 300 ) );
            Assert.Equal( new Vector2( 1, 0 ), input.ctrl_ls );
            Assert.Equal( Vector2.Zero, input.ctrl_rs );

            // The mouse at (400,500) is 200 pixels below the ship's screen spot (400,300), and the
            // right stick comes out as the unit vector (0,1), not (0,200).
            input.SetMouseKBControls( new KeyboardState(), new Vector2( 400, 500 ), true, new Vector2( 400, 300 ) );
            Assert.Equal( new Vector2( 0, 1 ), input.ctrl_rs );
        }

        /// <summary>
        /// Aims at the enemy until it is gone; returns the frames it took.
        /// </summary>
        static int ShootDown<T>( GameStateMainGame game, GameServices services, GameObjectPool<T> pool, T enemy ) where T : GameObject, new() {
            // The cap of 600 frames is ten seconds; a return of 600 means the enemy survived.
            int frames = 0;
            while (pool.ActiveCount > 0 && frames < 600) {
                GameStateInput input = Input();
                // The aim is the raw vector from ship to enemy, taken afresh each frame as the
                // enemy moves.
                input.ctrl_rs = enemy.Pos - services.player.Pos;
                Run( game, input );
                frames++;
            }
            return frames;
        }

        [Fact]
        public void ObjectsStartedOnOneSpotComeApart() {
            GameServices services;
            GameStateMainGame game = NewGame( out services );
            // A wanderer right on a wall's point, and a pair of wall movers on the ship, where they
            // have no way to chase it.
            GameObjectWall wall = services.pool_walls.New( new Vector2( 0, 200 ) );
            // Spawned exactly on the wall's position, the two start at distance zero.
            GameObjectWanderer wanderer = services.pool_wanderer.New( wall.Pos );
            GameObjectWallMover mover1 = services.pool_wall_mover.New( services.player.Pos );
            GameObjectWallMover mover2 = services.pool_wall_mover.New( services.player.Pos );
            // The movers are linked to each other, both spawned on the ship.
            mover1.OtherMover = mover2;
            mover2.OtherMover = mover1;

            // After ten frames a gap of more than one unit shows each pair was pushed apart.
            Run( game, Input(), 10 );
            Assert.True( Vector2.Distance( wall.Pos, wanderer.Pos ) > 1f );
            Assert.True( Vector2.Distance( mover1.Pos, mover2.Pos ) > 1f );
        }

        [Fact]
        public void WandererDiesToABulletAndScores() {
            GameServices services;
            GameStateMainGame game = NewGame( out services );
            // 120 units from the ship along -Y; it must fall in under a second and add exactly 50
            // to the score.
            GameObjectWanderer wanderer = services.pool_wanderer.New( new Vector2( 0, -120 ) );
            Assert.True( ShootDown( game, services, services.pool_wanderer, wanderer ) < 60 );
            Assert.Equal( 50, services.session.Score );
        }

        [Fact]
        public void WormBodyFollowsItsHead() {
            GameServices services;
            GameStateMainGame game = NewGame( out services );
            // Started at (0,-300), heading along -Y.
            GameObjectWorm worm = services.pool_worm.New( new Vector2( 0, -300 ), new Vector2( 0, -1 ) );
            Vector2 spawn = worm.Pos;
            GameRenderOutput output = new GameRenderOutput();
            Run( game, Input(), 60, output );
            Assert.True( Vector2.Distance( spawn, worm.Pos ) > 50f );

            // The links run from the head, one after another, each about a link long.
            List<Line> body = LinesOf( output, WormBody );
            // Fourteen links are drawn; the head is the one line in the darker green, and the
            // first link must start within 3 units of it.
            Assert.Equal( 14, body.Count );
            Vector2 head = LinesOf( output, new Vector4( 0.2f, 0.8f, 0.6f, 1f ) )[0].from;
            Assert.True( Vector2.Distance( head, body[0].from ) < 3f );
            // Each link starts where the one before it ends, and each is 8 to 20 units long.
            for (int i = 0; i < body.Count - 1; i++) {
                Assert.Equal( body[i].to, body[i + 1].from );
                Assert.InRange( Vector2.Distance( body[i].from, body[i].to ), 8f, 20f );
            }
        }

        [Fact]
        public void WormDiesToBulletsScoresAndTakesItsBody() {
            GameServices services;
            GameStateMainGame game = NewGame( out services );
            // The walls already active when the game starts; the worm adds its 14 body links to
            // this same pool.
            int ring = services.pool_walls.ActiveCount;
            GameObjectWorm worm = services.pool_worm.New( new Vector2( 0, -200 ), new Vector2( 0, -1 ) );
            Assert.Equal( ring + 14, services.pool_walls.ActiveCount );

            ShootDown( game, services, services.pool_worm, worm );
            Assert.Equal( 0, services.pool_worm.ActiveCount );
            // At least 300, not exactly, since other kills can add to the score while the worm is
            // being shot.
            Assert.True( services.session.Score >= 300 );
            // The body links leave the wall pool within two frames after the worm dies, not in the
            // same frame.
            Run( game, Input(), 2 );
            Assert.Equal( ring, services.pool_walls.ActiveCount );
        }
    }
}
