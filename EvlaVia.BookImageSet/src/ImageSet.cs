/*
 * Builds two lookup tables from embedded resources so other code can fetch an icon by a short
 * string key at either of two sizes. The static constructor creates both dictionaries and fills
 * them through LoadAllIcon. LoadAllIcon runs the small-size loader, then the large-size loader,
 * then a loader that fills both tables in pairs. Every key written goes into both tables, so once
 * loading finishes, a key found in one table is also found in the other. The dictionaries are
 * public shared state: callers read them directly and may change them, and a later call to
 * LoadAllIcon writes the resource icons back over any entries a caller replaced.
 */
using System.Drawing;
using System.Collections.Generic;
using EvlaVia.BookImageSet.Properties;



namespace EvlaVia.BookImageSet
{
    /// <summary>
    /// Being static, the two tables exist once per application domain and are shared by every
    /// caller; there is no instance to create.
    /// </summary>
    public static class ImageSet
    {
        /// <summary>
        /// Holds the icons from resources whose names end in _16, keyed by name. The key comparison
        /// is the default ordinal, case-sensitive one for strings, so "Print" does not find
        /// "print". Reading a missing key through the indexer throws KeyNotFoundException, while
        /// TryGetValue returns false.
        /// </summary>
        public static Dictionary<string, Icon> SmallIconList;
        /// <summary>
        /// Holds the icons from resources whose names end in _32, under the same keys as
        /// SmallIconList, so a name that works in one table also works here.
        /// </summary>
        public static Dictionary<string, Icon> LargeIconList;
        

        /// <summary>
        /// Runs once, before the first access to any member of the class. If reading a resource
        /// throws here, the type fails to initialise, and later uses of ImageSet throw
        /// TypeInitializationException.
        /// </summary>
        static ImageSet()
        {
            // Both dictionaries must exist before the call below, because the loaders only write
            // through the indexer and never create a table themselves.
            SmallIconList = new Dictionary<string, Icon>();
            LargeIconList = new Dictionary<string, Icon>();
            LoadAllIcon();
        }
        /// <summary>
        /// Public, so it can be called again after start-up. Indexer assignment adds a missing key
        /// or replaces the value of an existing one, so a second call never throws on duplicates
        /// and the key counts stay the same. Each listed key again points at its resource icon,
        /// undoing any replacement a caller made, while keys a caller added are left alone.
        /// </summary>
        public static void LoadAllIcon()
        {
            LoadSmallIcon();
            LoadLargeIcon();
            // Runs last, so on a key shared with the two loaders above, its entry would win; none
            // of its keys appear in those loaders, so nothing is overwritten today.
            LoadExtra();
        }

        /// <summary>
        /// Fills both tables in pairs: each key gets its _16 resource in SmallIconList and its _32
        /// resource in LargeIconList on adjacent lines. Keeping each pair together is what keeps
        /// the two tables holding the same keys. A key written on only one line of a pair would be
        /// found in one table and missing from the other.
        /// </summary>
        static void LoadExtra()
        {
            if (true)
            {
                // Numbered keys such as "book1" are different strings from unnumbered ones like
                // "book" set by the other loaders, so both kinds sit side by side in the tables.
                SmallIconList["search"] = Resources.search_16;
                LargeIconList["search"] = Resources.search_32;
                SmallIconList["barcode1"] = Resources.barcode1_16;
                LargeIconList["barcode1"] = Resources.barcode1_32;
                SmallIconList["book1"] = Resources.book1_16;
                LargeIconList["book1"] = Resources.book1_32;
                SmallIconList["book2"] = Resources.book2_16;
                LargeIconList["book2"] = Resources.book2_32;

                SmallIconList["book3"] = Resources.book3_16;
                LargeIconList["book3"] = Resources.book3_32;
                SmallIconList["book4"] = Resources.book4_16;
                LargeIconList["book4"] = Resources.book4_32;
                SmallIconList["bookcase1"] = Resources.bookcase1_16;
                LargeIconList["bookcase1"] = Resources.bookcase1_32;
                SmallIconList["calculator1"] = Resources.calculator1_16;
                LargeIconList["calculator1"] = Resources.calculator1_32;
                SmallIconList["candy1"] = Resources.candy1_16;
                LargeIconList["candy1"] = Resources.candy1_32;
                SmallIconList["candy2"] = Resources.candy2_16;
                LargeIconList["candy2"] = Resources.candy2_32;
                SmallIconList["candy3"] = Resources.candy3_16;
                LargeIconList["candy3"] = Resources.candy3_32;

                SmallIconList["car1"] = Resources.car1_16;
                LargeIconList["car1"] = Resources.car1_32;
                SmallIconList["car2"] = Resources.car2_16;
                LargeIconList["car2"] = Resources.car2_32;
                SmallIconList["car3"] = Resources.car3_16;
                LargeIconList["car3"] = Resources.car3_32;
                SmallIconList["car4"] = Resources.car4_16;
                LargeIconList["car4"] = Resources.car4_32;
                SmallIconList["cash1"] = Resources.cash1_16;
                LargeIconList["cash1"] = Resources.cash1_32;
                SmallIconList["chart1"] = Resources.chart1_16;
                LargeIconList["chart1"] = Resources.chart1_32;
                SmallIconList["chart2"] = Resources.chart2_16;
                LargeIconList["chart2"] = Resources.chart2_32;



                SmallIconList["chart3"] = Resources.chart3_16;
                LargeIconList["chart3"] = Resources.chart3_32;
                SmallIconList["cinema1"] = Resources.cinema1_16;
                LargeIconList["cinema1"] = Resources.cinema1_32;
                SmallIconList["cinema2"] = Resources.cinema2_16;
                LargeIconList["cinema2"] = Resources.cinema2_32;
                SmallIconList["cinema3"] = Resources.cinema3_16;
                LargeIconList["cinema3"] = Resources.cinema3_32;
                SmallIconList["cinema4"] = Resources.cinema4_16;
                LargeIconList["cinema4"] = Resources.cinema4_32;
                SmallIconList["cinema5"] = Resources.cinema5_16;
                LargeIconList["cinema5"] = Resources.cinema5_32;
                // "design1" sits beside the unnumbered "design" key from the base loaders. A
                // lookup needs the exact string, with no fallback from one to the other.
                SmallIconList["design1"] = Resources.design1_16;
                LargeIconList["design1"] = Resources.design1_32;


                SmallIconList["dinosaur1"] = Resources.dinosaur1_16;
                LargeIconList["dinosaur1"] = Resources.dinosaur1_32;
                SmallIconList["dinosaur2"] = Resources.dinosaur2_16;
                LargeIconList["dinosaur2"] = Resources.dinosaur2_32;
                SmallIconList["dinosaur3"] = Resources.dinosaur3_16;
                LargeIconList["dinosaur3"] = Resources.dinosaur3_32;
                SmallIconList["dinosaur4"] = Resources.dinosaur4_16;
                LargeIconList["dinosaur4"] = Resources.dinosaur4_32;
                SmallIconList["dinosaur5"] = Resources.dinosaur5_16;
                LargeIconList["dinosaur5"] = Resources.dinosaur5_32;
                SmallIconList["doc1"] = Resources.doc1_16;
                LargeIconList["doc1"] = Resources.doc1_32;

                SmallIconList["doc2"] = Resources.doc2_16;
                LargeIconList["doc2"] = Resources.doc2_32;
                SmallIconList["doc3"] = Resources.doc3_16;
                LargeIconList["doc3"] = Resources.doc3_32;
                SmallIconList["doc4"] = Resources.doc4_16;
                LargeIconList["doc4"] = Resources.doc4_32;
                SmallIconList["doc5"] = Resources.doc5_16;
                LargeIconList["doc5"] = Resources.doc5_32;
                SmallIconList["drink1"] = Resources.drink1_16;
                LargeIconList["drink1"] = Resources.drink1_32;
                SmallIconList["drink2"] = Resources.drink2_16;
                LargeIconList["drink2"] = Resources.drink2_32;

                SmallIconList["drink3"] = Resources.drink3_16;
                LargeIconList["drink3"] = Resources.drink3_32;
                SmallIconList["drink4"] = Resources.drink4_16;
                LargeIconList["drink4"] = Resources.drink4_32;
                SmallIconList["food1"] = Resources.food1_16;
                LargeIconList["food1"] = Resources.food1_32;
                SmallIconList["food2"] = Resources.food2_16;
                LargeIconList["food2"] = Resources.food2_32;
                SmallIconList["food3"] = Resources.food3_16;
                LargeIconList["food3"] = Resources.food3_32;
                SmallIconList["food4"] = Resources.food4_16;
                LargeIconList["food4"] = Resources.food4_32;

                SmallIconList["gift1"] = Resources.gift1_16;
                LargeIconList["gift1"] = Resources.gift1_32;
                SmallIconList["holiday1"] = Resources.holiday1_16;
                LargeIconList["holiday1"] = Resources.holiday1_32;
                SmallIconList["holiday2"] = Resources.holiday2_16;
                LargeIconList["holiday2"] = Resources.holiday2_32;
                SmallIconList["holiday3"] = Resources.holiday3_16;
                LargeIconList["holiday3"] = Resources.holiday3_32;
                SmallIconList["holiday4"] = Resources.holiday4_16;
                LargeIconList["holiday4"] = Resources.holiday4_32;
                SmallIconList["home1"] = Resources.home1_16;
                LargeIconList["home1"] = Resources.home1_32;

                SmallIconList["home2"] = Resources.home2_16;
                LargeIconList["home2"] = Resources.home2_32;
                // "image1", like "home1" and "home2" above, does not replace an unnumbered key; a
                // lookup of "image" still returns the icon written by LoadSmallIcon or
                // LoadLargeIcon.
                SmallIconList["image1"] = Resources.image1_16;
                LargeIconList["image1"] = Resources.image1_32;
                SmallIconList["invoice1"] = Resources.invoice1_16;
                LargeIconList["invoice1"] = Resources.invoice1_32;
                SmallIconList["money1"] = Resources.money1_16;
                LargeIconList["money1"] = Resources.money1_32;
                SmallIconList["money2"] = Resources.money2_16;
                LargeIconList["money2"] = Resources.money2_32;
                SmallIconList["money3"] = Resources.money3_16;
                LargeIconList["money3"] = Resources.money3_32;

                SmallIconList["save1"] = Resources.save1_16;
                LargeIconList["save1"] = Resources.save1_32;
                SmallIconList["shop1"] = Resources.shop1_16;
                LargeIconList["shop1"] = Resources.shop1_32;
                SmallIconList["shopping1"] = Resources.shopping1_16;
                LargeIconList["shopping1"] = Resources.shopping1_32;
                SmallIconList["music1"] = Resources.music1_16;
                LargeIconList["music1"] = Resources.music1_32;
                SmallIconList["music2"] = Resources.music2_16;
                LargeIconList["music2"] = Resources.music2_32;
                SmallIconList["people1"] = Resources.people1_16;
                LargeIconList["people1"] = Resources.people1_32;

                SmallIconList["people2"] = Resources.people2_16;
                LargeIconList["people2"] = Resources.people2_32;
                SmallIconList["people3"] = Resources.people3_16;
                LargeIconList["people3"] = Resources.people3_32;
                SmallIconList["people4"] = Resources.people4_16;
                LargeIconList["people4"] = Resources.people4_32;
                SmallIconList["people5"] = Resources.people5_16;
                LargeIconList["people5"] = Resources.people5_32;
                SmallIconList["people6"] = Resources.people6_16;
                LargeIconList["people6"] = Resources.people6_32;
				// "card1" and the base key "card" are separate entries, each with its own pair of
				// icons.
				SmallIconList["card1"] = Resources.card1_16;
                LargeIconList["card1"] = Resources.card1_32;

                SmallIconList["calendar1"] = Resources.calendar1_16;
                LargeIconList["calendar1"] = Resources.calendar1_32;
                SmallIconList["calendar2"] = Resources.calendar2_16;
                LargeIconList["calendar2"] = Resources.calendar2_32;
                SmallIconList["time1"] = Resources.time1_16;
                // This is the last pair. A new icon goes in as another pair of lines, with the _16
                // resource in the small table and the _32 resource in the large one. Because this
                // method runs after the base loaders, reusing one of their keys here would replace
                // their icon in both tables.
                LargeIconList["time1"] = Resources.time1_32;
                               


            }





        }


        /// <summary>
        /// Fills SmallIconList with the unnumbered keys from the _16 resources. It writes the same
        /// keys in the same order as LoadLargeIcon, and that parallel is what keeps the two tables
        /// matching, so a key added here needs its twin there.
        /// </summary>
        static void LoadSmallIcon()
        {
            SmallIconList["print"] = Resources.print_16;
            SmallIconList["private"] = Resources.private_16;
            SmallIconList["chart"] = Resources.chart_16;
            SmallIconList["grid"] = Resources.grid_16;
            SmallIconList["card"] = Resources.card_16;
            SmallIconList["grid_selected"] = Resources.grid_selected_16;
            SmallIconList["card_selected"] = Resources.card_selected_16;
            SmallIconList["design"] = Resources.design_16;
            SmallIconList["view"] = Resources.view_16;
            SmallIconList["report"] = Resources.report_16;
            SmallIconList["trash_empty"] = Resources.trash_empty_16;
            SmallIconList["trash_full"] = Resources.trash_full_16;
            SmallIconList["favorites"] = Resources.favorites_16;
            SmallIconList["shortcut"] = Resources.shortcut_16;
            SmallIconList["setup"] = Resources.setup_16;
            SmallIconList["app"] = Resources.app_16;
            SmallIconList["book"] = Resources.book_16;
            SmallIconList["info"] = Resources.info_16;
            SmallIconList["idea"] = Resources.idea_16;
            SmallIconList["run_app"] = Resources.run_app_16;
            SmallIconList["question"] = Resources.question_16;
            SmallIconList["alert"] = Resources.alert_16;
            SmallIconList["warning"] = Resources.warning_16;
            SmallIconList["home"] = Resources.home_16;
            SmallIconList["internet"] = Resources.internet_16;
            SmallIconList["check_internet"] = Resources.check_internet_16;
            SmallIconList["exchange"] = Resources.exchange_16;
            SmallIconList["download"] = Resources.download_16;
            SmallIconList["desktop"] = Resources.desktop_16;
            SmallIconList["book_open"] = Resources.book_open_16;
            SmallIconList["note"] = Resources.note_16;
            SmallIconList["bookmark"] = Resources.bookmark_16;
            SmallIconList["table_private"] = Resources.table_private_16;
            SmallIconList["edit"] = Resources.edit_16;
            SmallIconList["expression"] = Resources.expression_16;
            // Second write of the "shortcut" key in this method. The indexer replaces the value
            // from the earlier line with the same resource, so the table holds one entry for it
            // and 52 distinct keys from these 53 lines.
            SmallIconList["shortcut"] = Resources.shortcut_16;
            SmallIconList["harddisk"] = Resources.harddisk_16;
            SmallIconList["upload"] = Resources.upload_16;
            SmallIconList["unpack"] = Resources.unpack_16;
            SmallIconList["mydoc"] = Resources.mydoc_16;
            SmallIconList["child_table"] = Resources.child_table_16;
            SmallIconList["tag"] = Resources.tag_16;
            SmallIconList["layout"] = Resources.layout_16;
            SmallIconList["indexer"] = Resources.indexer_16;
            SmallIconList["image"] = Resources.image_16;
            SmallIconList["open"] = Resources.open_16;
            SmallIconList["key"] = Resources.key_16;
            SmallIconList["mail_merge"] = Resources.mail_merge_16;
            SmallIconList["send_mail"] = Resources.send_mail_16;
            SmallIconList["write_mail"] = Resources.write_mail_16;
			// As on every line here, the key string equals the resource name without its _16
			// suffix.
			SmallIconList["import"] = Resources.import_16;
            SmallIconList["mail_print"] = Resources.mail_print_16;
            SmallIconList["mail_save"] = Resources.mail_save_16;
        }

        /// <summary>
        /// Mirrors LoadSmallIcon with the _32 resources, and LoadAllIcon runs it second. Neither
        /// loader reads the other's table, so swapping their order would give the same contents.
        /// </summary>
        static void LoadLargeIcon()
        {
            // The order of these lines follows LoadSmallIcon line for line, which makes a missing
            // twin easy to spot when the two methods are compared side by side.
            LargeIconList["print"] = Resources.print_32;
            LargeIconList["private"] = Resources.private_32;
            LargeIconList["chart"] = Resources.chart_32;
            LargeIconList["grid"] = Resources.grid_32;
            LargeIconList["card"] = Resources.card_32;
            LargeIconList["grid_selected"] = Resources.grid_selected_32;
            LargeIconList["card_selected"] = Resources.card_selected_32;
            LargeIconList["design"] = Resources.design_32;
            LargeIconList["view"] = Resources.view_32;
            LargeIconList["report"] = Resources.report_32;
            LargeIconList["trash_empty"] = Resources.trash_empty_32;
            LargeIconList["trash_full"] = Resources.trash_full_32;
            LargeIconList["favorites"] = Resources.favorites_32;
            LargeIconList["shortcut"] = Resources.shortcut_32;
            LargeIconList["setup"] = Resources.setup_32;
            LargeIconList["app"] = Resources.app_32;
            LargeIconList["book"] = Resources.book_32;
            LargeIconList["info"] = Resources.info_32;
            LargeIconList["idea"] = Resources.idea_32;
            LargeIconList["run_app"] = Resources.run_app_32;
            LargeIconList["question"] = Resources.question_32;
            LargeIconList["alert"] = Resources.alert_32;
            LargeIconList["warning"] = Resources.warning_32;
            LargeIconList["home"] = Resources.home_32;
            LargeIconList["internet"] = Resources.internet_32;
            LargeIconList["check_internet"] = Resources.check_internet_32;
            LargeIconList["exchange"] = Resources.exchange_32;
            LargeIconList["download"] = Resources.download_32;
            LargeIconList["desktop"] = Resources.desktop_32;
            LargeIconList["book_open"] = Resources.book_open_32;
            LargeIconList["note"] = Resources.note_32;
            LargeIconList["bookmark"] = Resources.bookmark_32;
            LargeIconList["table_private"] = Resources.table_private_32;
            LargeIconList["edit"] = Resources.edit_32;
            LargeIconList["expression"] = Resources.expression_32;
            // As in LoadSmallIcon, "shortcut" is written twice and ends up as a single entry
            // holding the same resource.
            LargeIconList["shortcut"] = Resources.shortcut_32;
            LargeIconList["harddisk"] = Resources.harddisk_32;
            LargeIconList["upload"] = Resources.upload_32;
            LargeIconList["unpack"] = Resources.unpack_32;
            LargeIconList["mydoc"] = Resources.mydoc_32;
            LargeIconList["child_table"] = Resources.child_table_32;
            LargeIconList["tag"] = Resources.tag_32;
            LargeIconList["layout"] = Resources.layout_32;
            LargeIconList["indexer"] = Resources.indexer_32;
            LargeIconList["image"] = Resources.image_32;
            LargeIconList["open"] = Resources.open_32;
            LargeIconList["key"] = Resources.key_32;
            LargeIconList["mail_merge"] = Resources.mail_merge_32;
            LargeIconList["send_mail"] = Resources.send_mail_32;
            LargeIconList["write_mail"] = Resources.write_mail_32;
            LargeIconList["import"] = Resources.import_32;
            LargeIconList["mail_print"] = Resources.mail_print_32;
            // Last of 53 assignments. With the duplicate, this method leaves 52 keys in
            // LargeIconList, matching the keys LoadSmallIcon leaves in SmallIconList.
            LargeIconList["mail_save"] = Resources.mail_save_32;
        }

    }

}
