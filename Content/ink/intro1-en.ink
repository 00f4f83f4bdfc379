// A week before leaving.
Nour = Majd, I have news.
Majd = Tell me!
Nour = I'm leaving next week. I'm going to join my aunt in Budapest.
Majd = On your own?
Nour = Yes. A bus, then trains. I'll write to you at every stop.
WAIT 2s
Majd = Promise?
Nour = Promise.
-> END
