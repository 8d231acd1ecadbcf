/*
 * Fills a ListView with ScanRegel rows, showing the location-screen code or the scanner-screen
 * code depending on IsLocatieActivity. For codes matching the Artikel pattern, the amount is
 * edited through a NumberPicker instead of a label. Each picker change is written straight back
 * into the matching ScanRegel in the shared list. Because GetView reuses convertView rows, it sets
 * every visible state again on each call.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using System;
using System.Collections.Generic;

namespace WellaTor.Resources.layout
{
    public class InventarisatieAdapter : ArrayAdapter
    {
        public Context context;
        public List<ScanRegel> items;
        public LayoutInflater inflater;
        public int resource;
        public bool IsLocatieActivity;

        /// <summary>
        /// The base ArrayAdapter receives the same list, but Count and GetView read items directly.
        /// </summary>
        public InventarisatieAdapter(Context context, int resource, List<ScanRegel> items, bool isLocatieActivity) : base(context, resource, items)
        {
            this.context = context;
            this.resource = resource;
            this.items = items;

            IsLocatieActivity = isLocatieActivity;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var row = convertView;
            if (null == row)
            {
                // Because no parent is given, the root layout parameters from the row XML are not
                // applied.
                row = LayoutInflater.From(context).Inflate(resource, null);
            }

            ScanRegel item = items[position];

            if (null != item)
            {
                var lblBarcode = row.FindViewById<TextView>(Resource.Id.lblBarcode);
                var lblAmount = row.FindViewById<TextView>(Resource.Id.lblAmount);
                var amountPicker = row.FindViewById<NumberPicker>(Resource.Id.AmountPicker);

                amountPicker.MinValue = 0;
                amountPicker.MaxValue = 100;
                // The position is stored on the picker so the single shared handler knows which
                // item to update. It is reset on every bind because recycled rows change position.
                amountPicker.Tag = position;

                // The picker replaces the amount label only when the code shown for this activity
                // matches the Artikel barcode pattern; a reused row starts from the layout's state.
                lblAmount.Visibility = ViewStates.Visible;
                amountPicker.Visibility = ViewStates.Gone;
                if (IsLocatieActivity)
                {
                    if (item.CodeLocatieActivityList != null)
                    {
                        if (Functies.BarcodeIsMatch(item.CodeLocatieActivityList, Functies.BarcodeSoorten.Artikel))
                        {
                            lblAmount.Visibility = ViewStates.Gone;
                            amountPicker.Visibility = ViewStates.Visible;
                        }
                    }
                }
                else
                {
                    if (item.CodeScannerActivityList != null)
                    {
                        if (Functies.BarcodeIsMatch(item.CodeScannerActivityList, Functies.BarcodeSoorten.Artikel))
                        {
                            lblAmount.Visibility = ViewStates.Gone;
                            amountPicker.Visibility = ViewStates.Visible;
                        }
                    }
                }

                // Unlike lblAmount and amountPicker above, the barcode label is null-checked
                // before use.
                if (lblBarcode != null)
                {
                    if (IsLocatieActivity)
                    {
                        lblBarcode.Text = item.CodeLocatieActivityList;
                    }
                    else
                    {
                        lblBarcode.Text = item.CodeScannerActivityList;
                    }
                }

                if (lblAmount != null)
                    lblAmount.Text = item.Amount.ToString();

                // Set before the handler is reattached, so filling in the stored value does not go
                // through AmountPicker_ValueChanged for this row.
                if (amountPicker != null)
                    amountPicker.Value = item.Amount;

                // Removing the handler before adding it keeps one subscription per picker across
                // the many GetView calls on a recycled row. Without this, a single change would
                // run the handler several times.
                amountPicker.ValueChanged -= AmountPicker_ValueChanged;
                amountPicker.ValueChanged += AmountPicker_ValueChanged;
            }

            return row;
        }

        private void AmountPicker_ValueChanged(object sender, NumberPicker.ValueChangeEventArgs e)
        {
            // Tag holds the position written in GetView, so the new value lands in the caller's
            // list, not only in the view; it persists there after the row is scrolled away.
            items[(int)e.Picker.Tag].Amount = e.NewVal;
        }

        public override int Count
        {
            get
            {
                return items.Count;
            }
        }
    }
}
