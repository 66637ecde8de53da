/*
 * Draws a per-frame IMGUI shop window at an altar that sells items from the EvolutionShop instance
 * for favour points held in the altar map's EvolutionMapComponent. A paid refresh spends 10 EP and
 * calls RefreshShop on the shop. After the player picks a living free colonist, psylink options
 * for that pawn appear in one row, with the shop's regular items in a scrolling grid below.
 * Clicking an affordable tile spends its cost through TryConsumeEP and passes the item to
 * GiveItemToPawn for the selected pawn. Otherwise a message gives the first reason the purchase
 * was refused.
 */
using System.Collections.Generic;
using RimWorld;
using Verse;
using UnityEngine;

namespace ColonistEvolution
{
    public class Window_Shop : Window
    {
        /// <summary>
        /// Edge of a tile's icon; each tile adds a label line at +2 px (20 px tall) and an 18 px
        /// cost line, so grid rows step IconSize + 40 = 104 px, exactly 64 + 2 + 20 + 18.
        /// </summary>
        private const float IconSize = 64f;
        private const float IconSpacing = 10f;
        private const float RowHeight = 120f;
        /// <summary>
        /// Altar the window belongs to; its map provides the EP pool and the colonists listed in
        /// the selector.
        /// </summary>
        private Building altar;
        private Pawn selectedPawn;
        private Vector2 scrollPosition;
        
        public override Vector2 InitialSize => new Vector2(600f, 550f);
        
        public Window_Shop(Building altar)
        {
            this.altar = altar;
            // With forcePause off the game keeps running while the shop is open, so the altar and
            // the selected pawn are rechecked every frame.
            this.forcePause = false;
            this.doCloseX = true;
        }
        
        public override void DoWindowContents(Rect inRect)
        {
            // The altar can be destroyed while the shop is open; closing here keeps the Map
            // lookups below from running on a destroyed building.
            if (altar == null || altar.Destroyed)
            {
                Close();
                return;
            }
            
            var mapComp = altar.Map?.GetComponent<EvolutionMapComponent>();
            var shop = EvolutionShop.GetInstance();
            
            // If either the map component or the shop is missing, the window stays blank for this
            // frame.
            if (mapComp == null || shop == null) return;
            
            float curY = 0f;
            
            Text.Font = GameFont.Medium;
            Widgets.Label(new Rect(0f, curY, inRect.width, 30f), "灵能商店");
            curY += 35f;
            
            Text.Font = GameFont.Small;
            Widgets.Label(new Rect(0f, curY, inRect.width - 120f, 25f), $"可用恩赐点数: {mapComp.storedEP} EP");
            
            var resetRect = new Rect(inRect.width - 110f, curY, 100f, 25f);
            // Below 10 EP the refresh button is inactive; the spend is still checked, and the
            // rejection message appears only when TryConsumeEP declines.
            bool canReset = mapComp.storedEP >= 10;
            if (Widgets.ButtonText(resetRect, "刷新 (10 EP)", true, canReset, canReset))
            {
                if (mapComp.TryConsumeEP(10))
                {
                    shop.RefreshShop();
                }
                else
                {
                    Messages.Message("恩赐点数不足！需要 10 EP", MessageTypeDefOf.RejectInput, true);
                }
            }
            curY += 30f;
            
            Widgets.Label(new Rect(0f, curY, inRect.width, 25f), "选择殖民者:");
            curY += 25f;
            
            var selectorRect = new Rect(0f, curY, inRect.width, 30f);
            DrawPawnSelector(selectorRect);
            curY += 35f;
            
            if (selectedPawn != null && !selectedPawn.Dead)
            {
                Widgets.Label(new Rect(0f, curY, inRect.width, 25f), $"当前选择: {selectedPawn.LabelShort}");
                curY += 30f;
                
                // Psylink options depend on the selected pawn, so this row is rebuilt each frame
                // and hidden entirely when the list is empty.
                var psylinkOptions = shop.GetPsylinkOptionsForPawn(selectedPawn);
                if (psylinkOptions.Count > 0)
                {
                    Text.Font = GameFont.Small;
                    Widgets.Label(new Rect(0f, curY, inRect.width, 25f), "启灵神经:");
                    curY += 25f;
                    
                    // Psylink tiles run left to right in 74 px steps with no wrapping; for
                    // example, the third tile starts at x 148.
                    float x = 0f;
                    foreach (var item in psylinkOptions)
                    {
                        var iconRect = new Rect(x, curY, IconSize, IconSize);
                        var labelRect = new Rect(x, curY + IconSize + 2f, IconSize, 20f);
                        var costRect = new Rect(x, curY + IconSize + 22f, IconSize, 18f);
                        
                        DrawShopItemIconWithLabels(iconRect, labelRect, costRect, item, -1, mapComp, shop);
                        
                        x += IconSize + IconSpacing;
                    }
                    
                    // Moves past the psylink block: 104 px of tile plus extra space, for a 109 px
                    // step.
                    curY += 85f + 24f;
                }
                
                Text.Font = GameFont.Small;
                Widgets.Label(new Rect(0f, curY, inRect.width, 25f), "灵能能力:");
                curY += 25f;
                
                // With no stock, the prompt replaces the grid and the frame ends here.
                if (shop.shopItems.Count == 0)
                {
                    Widgets.Label(new Rect(0f, curY, inRect.width, 100f), "商店暂无商品，请等待刷新");
                    return;
                }
                
                // Scroll content height counts the grid's rows, with DrawShopItems' column count for
                // the view width below; for example, 12 items in 7 columns give 2 rows of 104 px.
                float columns = Mathf.Floor((inRect.width - 36f + IconSpacing) / (IconSize + IconSpacing));
                float contentHeight = Mathf.Ceil(shop.shopItems.Count / columns) * (IconSize + 40f);
                
                // The scroll area takes the remaining window height less a 10 px margin; the view
                // is 16 px narrower to leave room for the scrollbar.
                var shopScrollRect = new Rect(0f, curY, inRect.width - 20f, inRect.height - curY - IconSpacing);
                var viewRect = new Rect(0f, 0f, shopScrollRect.width - 16f, contentHeight);
                Widgets.BeginScrollView(shopScrollRect, ref scrollPosition, viewRect, true);
                
                DrawShopItems(viewRect, shop, mapComp);
                
                Widgets.EndScrollView();
            }
            else
            {
                Widgets.Label(new Rect(0f, curY, inRect.width, 100f), "请从上方列表选择一个殖民者");
            }
        }
        
        private void DrawPawnSelector(Rect rect)
        {
            var colonists = new List<Pawn>();
            foreach (var pawn in altar.Map.mapPawns.FreeColonists)
            {
                if (pawn != null && !pawn.Dead)
                {
                    colonists.Add(pawn);
                }
            }
            
            if (colonists.Count == 0)
            {
                Widgets.Label(rect, "没有可用的殖民者");
                return;
            }
            
            float buttonSpacing = 5f;
            // Buttons narrow below 100 px when the row would not hold every colonist, so each one
            // gets a button; whole pixels keep the last button inside the right edge.
            float buttonWidth = Mathf.Min(100f, Mathf.Floor((rect.width + buttonSpacing) / colonists.Count) - buttonSpacing);
            
            float currentX = rect.x;
            
            foreach (var pawn in colonists)
            {
                if (currentX + buttonWidth > rect.xMax)
                {
                    break;
                }
                
                var btnRect = new Rect(currentX, rect.y, buttonWidth, rect.height);
                
                bool isSelected = selectedPawn == pawn;
                if (Widgets.ButtonText(btnRect, pawn.LabelShort, true, true, true))
                {
                    selectedPawn = pawn;
                }
                
                if (isSelected)
                {
                    Widgets.DrawBox(btnRect, 2);
                }
                
                currentX += buttonWidth + buttonSpacing;
            }
        }
        
        /// <summary>
        /// Places items left to right and starts a new 104 px row after as many tiles as fit,
        /// computed as floor((width + 10) / 74) because the last tile needs no trailing gap. For
        /// example, a 528 px view gives floor(538 / 74) = 7 columns, so items 7 and 14 start new
        /// rows.
        /// </summary>
        private void DrawShopItems(Rect viewRect, EvolutionShop shop, EvolutionMapComponent mapComp)
        {
            float curX = 0f;
            float curY = 0f;
            float columns = Mathf.Floor((viewRect.width + IconSpacing) / (IconSize + IconSpacing));
            
            for (int i = 0; i < shop.shopItems.Count; i++)
            {
                // columns is a float, so this is float modulo, which is 0 exactly at multiples of
                // the column count. A view under 64 px gives 0 columns, modulo by zero yields NaN,
                // and no row break happens.
                if (i > 0 && i % columns == 0)
                {
                    curX = 0f;
                    curY += IconSize + 40f;
                }
                
                var iconRect = new Rect(curX, curY, IconSize, IconSize);
                DrawShopItemIcon(iconRect, shop.shopItems[i], i, mapComp, shop);
                
                curX += IconSize + IconSpacing;
            }
        }
        
        private void DrawShopItemIcon(Rect rect, ShopItem item, int index, EvolutionMapComponent mapComp, EvolutionShop shop)
        {
            // A tile is buyable only when it is unbought, affordable and a pawn is selected; this
            // one flag drives the shading, the cost colour and the click handling.
            bool canBuy = !item.purchased && mapComp.storedEP >= item.cost && selectedPawn != null;
            
            // Bought tiles get a darker, more opaque overlay than tiles that are merely
            // unaffordable, so the two states look different.
            if (item.purchased)
            {
                Widgets.DrawRectFast(rect, new Color(0.3f, 0.3f, 0.3f, 0.5f));
            }
            else if (!canBuy)
            {
                Widgets.DrawRectFast(rect, new Color(0.2f, 0.2f, 0.2f, 0.3f));
            }
            
            Widgets.DrawBox(rect, 1);
            
            if (item.Icon != null)
            {
                // GUI.color is global IMGUI state, so it is reset to white right after the tinted
                // draw; otherwise later widgets would inherit the grey.
                GUI.color = item.purchased ? Color.gray : Color.white;
                Widgets.DrawTextureFitted(rect, item.Icon, 1f);
                GUI.color = Color.white;
            }
            
            var labelRect = new Rect(rect.x, rect.yMax + 2f, rect.width, 20f);
            Text.Font = GameFont.Tiny;
            // Labels longer than 8 characters are cut to their first 8 plus an ellipsis to fit the
            // 64 px tile; for example, a 12-character name shows only its first 8.
            string truncatedLabel = item.Label;
            if (truncatedLabel.Length > 8)
            {
                truncatedLabel = truncatedLabel.Substring(0, 8) + "...";
            }
            Widgets.Label(labelRect, truncatedLabel);
            // The font is restored to Small after each Tiny label, since Text.Font applies to
            // every widget drawn afterwards.
            Text.Font = GameFont.Small;
            
            var costRect = new Rect(rect.x, labelRect.yMax, rect.width, 18f);
            Text.Font = GameFont.Tiny;
            if (canBuy)
            {
                GUI.color = Color.green;
            }
            else
            {
                GUI.color = Color.red;
            }
            Widgets.Label(costRect, $"{item.cost} EP");
            GUI.color = Color.white;
            Text.Font = GameFont.Small;
            
            // In this grid variant, the tooltip and click area cover only the icon, not the label
            // and cost lines beneath it.
            if (Mouse.IsOver(rect))
            {
                TooltipHandler.TipRegion(rect, GetItemTooltip(item));
            }
            
            // ButtonInvisible makes the icon area clickable without drawing a button over it.
            if (Widgets.ButtonInvisible(rect))
            {
                if (canBuy)
                {
                    // The entry is marked bought and the item handed over only if the spend
                    // succeeds.
                    if (shop.PurchaseItem(index, mapComp.storedEP) && mapComp.TryConsumeEP(item.cost))
                    {
                        shop.GiveItemToPawn(selectedPawn, item);
                        
                        Messages.Message($"{selectedPawn.LabelShort}获得了: {item.Label}", MessageTypeDefOf.PositiveEvent, true);
                    }
                }
                else
                {
                    // Refusal reasons are checked in order (already bought, then too little EP,
                    // then no pawn), and only the first that applies is reported.
                    if (item.purchased)
                    {
                        Messages.Message("该商品已购买", MessageTypeDefOf.RejectInput, true);
                    }
                    else if (mapComp.storedEP < item.cost)
                    {
                        Messages.Message($"恩赐点数不足！需要 {item.cost} EP", MessageTypeDefOf.RejectInput, true);
                    }
                    else if (selectedPawn == null)
                    {
                        Messages.Message("请先选择一个殖民者", MessageTypeDefOf.RejectInput, true);
                    }
                }
            }
        }
        
        /// <summary>
        /// Uses the same tile drawing and purchase logic as DrawShopItemIcon, but takes label and
        /// cost rectangles from the caller. It also allows up to 10 characters before truncating,
        /// and its hover and click area spans the icon, label and cost together.
        /// </summary>
        private void DrawShopItemIconWithLabels(Rect iconRect, Rect labelRect, Rect costRect, ShopItem item, int index, EvolutionMapComponent mapComp, EvolutionShop shop)
        {
            bool canBuy = !item.purchased && mapComp.storedEP >= item.cost && selectedPawn != null;
            
            if (item.purchased)
            {
                Widgets.DrawRectFast(iconRect, new Color(0.3f, 0.3f, 0.3f, 0.5f));
            }
            else if (!canBuy)
            {
                Widgets.DrawRectFast(iconRect, new Color(0.2f, 0.2f, 0.2f, 0.3f));
            }
            
            Widgets.DrawBox(iconRect, 1);
            
            if (item.Icon != null)
            {
                GUI.color = item.purchased ? Color.gray : Color.white;
                Widgets.DrawTextureFitted(iconRect, item.Icon, 1f);
                GUI.color = Color.white;
            }
            
            Text.Font = GameFont.Tiny;
            string truncatedLabel = item.Label;
            if (truncatedLabel.Length > 10)
            {
                truncatedLabel = truncatedLabel.Substring(0, 10) + "...";
            }
            Widgets.Label(labelRect, truncatedLabel);
            Text.Font = GameFont.Small;
            
            Text.Font = GameFont.Tiny;
            if (canBuy)
            {
                GUI.color = Color.green;
            }
            else
            {
                GUI.color = Color.red;
            }
            Widgets.Label(costRect, $"{item.cost} EP");
            GUI.color = Color.white;
            Text.Font = GameFont.Small;
            
            // Spans from the top of the icon to the bottom of the cost line; with the psylink
            // row's rects this is 22 + 64 + 18 = 104 px tall.
            var combinedRect = new Rect(iconRect.x, iconRect.y, iconRect.width, costRect.yMax - iconRect.y);
            if (Mouse.IsOver(combinedRect))
            {
                TooltipHandler.TipRegion(combinedRect, GetItemTooltip(item));
            }
            
            if (Widgets.ButtonInvisible(combinedRect))
            {
                if (canBuy)
                {
                    if (mapComp.TryConsumeEP(item.cost))
                    {
                        shop.GiveItemToPawn(selectedPawn, item);
                        
                        Messages.Message($"{selectedPawn.LabelShort}获得了: {item.Label}", MessageTypeDefOf.PositiveEvent, true);
                    }
                }
                else
                {
                    if (item.purchased)
                    {
                        Messages.Message("该商品已购买", MessageTypeDefOf.RejectInput, true);
                    }
                    else if (mapComp.storedEP < item.cost)
                    {
                        Messages.Message($"恩赐点数不足！需要 {item.cost} EP", MessageTypeDefOf.RejectInput, true);
                    }
                    else if (selectedPawn == null)
                    {
                        Messages.Message("请先选择一个殖民者", MessageTypeDefOf.RejectInput, true);
                    }
                }
            }
        }
        
        /// <summary>
        /// Builds rich text from the bold label, a blank line, the description and the price,
        /// adding a red purchased marker when the item is already bought.
        /// </summary>
        private string GetItemTooltip(ShopItem item)
        {
            string tooltip = $"<b>{item.Label}</b>\n";
            tooltip += $"\n{item.Description}";
            tooltip += $"\n\n价格: {item.cost} EP";
            
            if (item.purchased)
            {
                tooltip += "\n\n<color=red>已购买</color>";
            }
            
            return tooltip;
        }
    }
}
