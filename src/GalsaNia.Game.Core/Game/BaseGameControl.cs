/*
 * Translates player commands into calls on a GameContext: scene navigation, skipping sequences,
 * dialog choices, minigame events, hand and mouse-over item selection, item use and examination,
 * and avatar movement. Every method is virtual so a front end can override single commands; Update
 * does nothing here. The context's sequence player and dialog system decide which commands take
 * effect, as in AbortBlockingProcess and MayInteract.
 */
using System.Linq;
using Pixelpracht.Geometry2D;
using GalsaNia.Game.Core.Assets;

namespace GalsaNia.Game.Core.Game
{
    public class BaseGameControl
    {
        GameContext _context;

        public BaseGameControl(GameContext context)
        {
            _context = context;
        }

        public virtual void Update(int milliseconds)
        {

        }

        public virtual void ReturnToParentScene()
        {
            _context.ReturnToParentScene();
        }

        public virtual void AbortBlockingProcess()
        {
            // A running sequence takes priority and is skipped completely; only when no sequence
            // is active is an open dialog left through its exit choice.
            if (_context.SequencePlayer.IsActive)
            {
                _context.SequencePlayer.SkipAll();
            }
            else if (_context.DialogSystem.IsActive)
            {
                _context.DialogSystem.AutoChooseExit();
            }
        }

        public virtual void SkipSequence()
        {
            _context.SequencePlayer.Skip();
        }

        public virtual void ExitDialog()
        {
            _context.DialogSystem.AutoChooseExit();
        }

        public virtual void ChooseDialogSystemOption(int index)
        {
            _context.DialogSystem.SelectOption(index);
        }

        public virtual void SendMinigameEvent(int index)
        {
            _context.MinigameSystem.SendEvent(index);
        }

        public virtual void ActivateCharacter(Character c)
        {
            // Activation is a script event sent to the character's logic with no data.
            c.Logic.Send("character.Activate", null);
        }

        public virtual void SetHandItem(ItemAsset item)
        {
            _context.HandItem = item;
        }

        public virtual void SetMouseOverItem(ItemAsset itemAsset)
        {
            _context.MouseOverItem = itemAsset;
        }

        public virtual void UseCurrentItem()
        {
            if (_context.MouseOverItem == null)
            {
                return;
            }
            UseUtem(_context.MouseOverItem);
        }

        public virtual void UseUtem(ItemAsset item)
        {
            // The item's logic is asked about the current hand item even when that is null. The
            // interaction goes ahead with an empty hand, or with a hand item the logic accepts.
            bool canInteractWith = item.Logic.CanInteractWith(_context.HandItem);
            if (_context.HandItem == null || canInteractWith)
            {
                _context.Avatar.Character.Logic.Send("character.Interact", item.Id);
                _context.SequencePlayer.VisualizeInteraction(item, _context.HandItem);
                // The hand item is consumed only after an accepted combination; with an empty hand
                // this step is skipped.
                if (canInteractWith)
                {
                    _context.HandItem = null;
                }
            }
        }

        public virtual void ExamineCurrentItem()
        {
            if (_context.MouseOverItem == null)
            {
                return;
            }
            ExamineItem(_context.MouseOverItem);
        }

        public virtual void ExamineItem(ItemAsset item)
        {
            _context.SequencePlayer.VisualizeExamineInteraction(item);
        }

        public virtual void SetCurrentShot(string shot)
        {
            _context.SetCurrentShot(shot);
        }

        public virtual void MoveAvatarTo(Vector2D pos)
        {
            // Any walk in progress is stopped before the new target is set; the coordinates are
            // narrowed to float.
            if (_context.Avatar.IsMoving)
            {
                _context.Avatar.Stop();
            }
            _context.Avatar.MoveToPosition(new MovePosition((float)pos.X, (float)pos.Y));
        }

        public virtual bool MayInteract()
       {
            // Interaction is allowed only while neither a sequence nor a dialog is running.
            return !_context.SequencePlayer.IsActive && !_context.DialogSystem.IsActive;
        }
    }
}
