// Le jour du départ.
Nour = Mon sac est prêt. Il est lourd !
Majd = Tu as pris ton chargeur ?
Nour = Oui, oui. Et les « gâteaux de ta mère » aussi.
Nour = Le bus part dans dix minutes.
Majd = Bon voyage, Nour.
Nour = À ce soir, depuis Athènes !
-> END
