<?xml version="1.0" encoding="utf-8"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" />
  <xsl:template match="/">
    <xsl:for-each select="rss/channel">
      <html>
        <head><title><xsl:value-of select="title" /></title><link rel="stylesheet" type="text/css" href="Feed/rss.css" /></head>
        <body>
          <h1><a href="{link}"><xsl:value-of select="title" /></a></h1>
          <p class="channel"><xsl:value-of select="description" /></p>
          <xsl:for-each select="item">
            <div class="item">
              <h2><a href="{link}"><xsl:value-of select="title" /></a></h2>
              <div class="date"><xsl:value-of select="pubDate" /></div>
              <div class="text"><xsl:value-of select="description" disable-output-escaping="yes" /></div>
            </div>
          </xsl:for-each>
        </body>
      </html>
    </xsl:for-each>
  </xsl:template>
</xsl:stylesheet>
